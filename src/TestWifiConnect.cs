/*
 * Test helpers for joining Wi-Fi through a native Android plugin; Start initializes
 * ContentDownloader, and ConnectWifi reports the plugin's result in debugText.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TestWifiConnect : MonoBehaviour
{
    public Text debugText;
    bool isRun;
    bool light;
    void Start()
    {
        ContentDownloader.GetInstance.Init();
    }

    public void DownLoadAssetBundle() {
        string url = "http://203.0.113.5/starar/ar/invitation/android/1.0.1/invitation";
        string md5hash = "A31728BA021742EA8951347DB2F1DFC8";
    }
    
    void Update()
    {
        
    }
    public void ConnectWifi() {
        isRun = true;
        
        string ssid = string.Empty;
        string pass = string.Empty;
        string wpa = string.Empty;
        
        // The plugin's ConnectWifi takes the Android application context as its first argument, so
        // it is fetched from the Unity player's current activity.
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject appContext = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        AndroidJavaClass jc = new AndroidJavaClass("com.mirebex.dev.wificonnectmodule.WifiConnector");
        // All three network arguments are empty strings here; the int the plugin returns is
        // appended to debugText on a new line.
        int callback =  jc.CallStatic<int>( "ConnectWifi", appContext, ssid, pass, wpa );

        debugText.text += "\n" + callback;
        
        
    }
    
    
    
}
