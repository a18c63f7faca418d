// The developer screens of the build, with the objects and fields their scripts read.
using UnityEngine;
using UnityEngine.UI;

public static class DevScenes
{
    public static void Register()
    {
        // Each test scene is one GameObject holding its script. The script's output field points
        // to a Text made by Label.
        Host.RegisterScene("QRreaderTest", () => new GameObject("QRreaderTest").AddComponent<QRreaderTest>().txt = Label("txt"));
        Host.RegisterScene("DownloadTest", () => new GameObject("DownloadTest").AddComponent<DownloadTest>().debugText = Label("debugText"));
        Host.RegisterScene("TestWifiConnect", () => new GameObject("TestWifiConnect").AddComponent<TestWifiConnect>().debugText = Label("debugText"));
        Host.RegisterScene("WifiConnectTest", () => new GameObject("WifiConnectTest").AddComponent<WifiConnectTest>().txt = Label("txt"));
    }

    /// <summary>
    /// The label gets its own root GameObject and is not parented under the test object.
    /// </summary>
    static Text Label(string name) { return new GameObject(name).AddComponent<Text>(); }
}
