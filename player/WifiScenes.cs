// The Wi-Fi bundle scene and the AR developer screens of the build (ARTest, ARContentLoader), with the objects and fields their scripts read.
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using static ARScenes;

public static class WifiScenes
{
    public static void Register()
    {
        Host.RegisterScene("wifi", Wifi);
        Host.RegisterScene("ARTest", () => New<ARTest>("ARTest").loadIndicator = New<Image>("LoadIndicator"));
        Host.RegisterScene("ARContentLoader", ContentLoader);
    }

    static Animator Animated(string name, Component parent, string state = null)
    {
        Animator a = New<Renderer>(name, parent).gameObject.AddComponent<Animator>();
        a.DefaultState = state;
        return a;
    }

    // The icon flies from the marker to a point before the camera; the text stays on screen after the content hides.
    static void Wifi()
    {
        WifiTargetMapper m = New<WifiTargetMapper>("WifiTarget");
        m.targetNames.Add("wifi");
        m.arEvent = AREvent.AR_WIFI;
        m.attachMode = AttachMode.ATTACH_CAMERA;
        m.attachPositon = new Vector3(0, 0, 2);
        m.firstWifiAniName = "Wifi_First";
        m.wifiLoopAniName = "Wifi_Loop";
        m.wifiInteractiveRotPivot = New<Transform>("InteractivePivot", m);
        m.wifiRotPivot = New<Transform>("RotPivot", m.wifiInteractiveRotPivot);
        m.wifiAnimator = Animated("WifiIcon", m.wifiRotPivot);
        m.touchIndicator = Animated("TouchIndicator", m.wifiInteractiveRotPivot);
        m.wifiLoading = New<Transform>("WifiLoading", m.wifiInteractiveRotPivot, false).gameObject;
        m.loading = New<Renderer>("Loading", m.wifiLoading.transform).transform;
        m.connectText = New<Text>("ConnectText", New<Canvas>("WifiCanvas"));

        // The guide icon: shown while the marker is tracked, it moves to the camera, loops and waits for a tap.
        WifiAnimationControl w = Animated("WifiGuide", m, "Wifi_animation").gameObject.AddComponent<WifiAnimationControl>();
        w.wifiPivot = New<Transform>("Pivot", w);
        w.guideTap = Animated("GuideTap", w).GetComponent<Renderer>();
        w.loadingCanvas = New<Canvas>("LoadingCanvas", w);
        w.loadingObject = New<Transform>("LoadingObject", w.loadingCanvas).gameObject;
        w.loadingIndicator = New<Image>("LoadingIndicator", w.loadingObject.transform);
        w.gameObject.SetActive(false);
        m.actObjects = m.disObjects = new[] { w.gameObject };
    }

    static void ContentLoader()
    {
        Camera camera = New<Camera>("ARCamera");
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<VuforiaBehaviour>();
        ARContentLoader l = New<ARContentLoader>("ARContentLoader");
        l.ArCamera = camera;
        l.serverUri = ClientManager.SERVER_HOST + "/files/";
        Canvas canvas = New<Canvas>("Canvas");
        l.ProgressBar = New<Slider>("ProgressBar", canvas);
        l.downloadStatus = New<Text>("DownloadStatus", canvas);
        // The asset the served invitation bundle lists, as the bundle's data would hold it.
        Host.RegisterPrefab("InvitationLayout", Host.MakePrefab(new GameObject("InvitationLayout")));
        // The developer's content list and credentials, given once the screen's Start has cleared the lists.
        Host.Later(() => Host.Later(() =>
        {
            ARContentManager c = GenericSingletonClass<ARContentManager>.Instance;
            c.UNPACKED_UID = PlayerPrefs.GetString("x-unpacked-uid");
            c.UNPACKED_TOKEN = PlayerPrefs.GetString("x-unpacked-token");
            string files = Application.persistentDataPath + "/";
            c.Add_AssetBundle("invitation", files + "invitation");
            c.Add_MarkerSet("invitation-marker.xml", files + ARContentManager.MARKER_FOLDER + "/invitation-marker.xml");
            c.Add_VideoFile("invitation.mp4", files + ARContentManager.VIDEO_FOLDER + "/invitation.mp4");
        }));
    }
}
