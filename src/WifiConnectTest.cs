using UnityEngine;
using UnityEngine.UI;

public class WifiConnectTest : MonoBehaviour
{
    public Text txt;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Stores the network settings before connecting, because ConnectWifi reads them back from
    /// PlayerPrefs rather than taking parameters.
    /// </summary>
    public void OnConnectWifi()
    {
        PlayerPrefs.SetString("wifi-ssid", "examplenet");
        PlayerPrefs.SetString("wifi-pass", "WIFI_PASSWORD_PLACEHOLDER");
        PlayerPrefs.SetString("wifi-wpa", "WPA2");

        // The callback can run more than once, so each result is appended as its own line.
        WifiManager.GetInstance.Connect((string success) =>
        {
            txt.text += success + "\n";
        });
    }
}
