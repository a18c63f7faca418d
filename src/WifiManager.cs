/*
 * Joins an Android device to a Wi-Fi network whose SSID, password and security kind are read from
 * PlayerPrefs, and reports the outcome as a string to a caller-supplied callback. Connect stores
 * the callback and runs ConnectWifi, which reports "already_connected" at once, or asks a native
 * connector to join and starts a coroutine that checks the connection every two seconds. After
 * five failed checks a native YES/NO dialog appears, and its answer returns through
 * UnitySendMessage to FromIOSMessage, which retries or reports "connection_failed". All state
 * lives on one lazily created instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System;

public class WifiManager : MonoBehaviour
{
    private static WifiManager _instance = null;
    /// <summary>
    /// Creates a GameObject named "WifiManager" on first access; that name is the UnitySendMessage
    /// target used by both dialog listeners, so renaming it would lose the button answers.
    /// </summary>
    public static WifiManager GetInstance
    {
        get
        {
            if(_instance == null)
            {
                GameObject obj = new GameObject("WifiManager");
                _instance = obj.AddComponent<WifiManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Security codes passed to the native ConnectWifi; any stored kind other than "WPA" or "WPA2",
    /// including a missing one, maps to WIFI_WEB (0).
    /// </summary>
    public const int WIFI_WEB = 0;
    public const int WIFI_WPA = 1;
    public const int WIFI_WPA2 = 2;

    /// <summary>
    /// Set by Connect and invoked by ConnectWifi and FromIOSMessage, so Connect must run before
    /// either of them.
    /// </summary>
    System.Action<string> successCallbackFunc;

    public bool CheckConnect()
    {
        return ConnectedSSIDName();
    }

    public void ConnectWifi()
    {
        // Returns before reading credentials, so no join request or polling starts when the device
        // is already on the stored network.
        if (ConnectedSSIDName())
        {
            successCallbackFunc("already_connected");
            return;
        }

        string ssid = PlayerPrefs.GetString("wifi-ssid");
        string pass = PlayerPrefs.GetString("wifi-pass");
        string wpaState = PlayerPrefs.GetString("wifi-wpa");

        int wpa = WIFI_WEB;
        switch (wpaState)
        {
            case "WPA":
                wpa = WIFI_WPA;
                break;
            case "WPA2":
                wpa = WIFI_WPA2;
                break;
        }

        // Reset on every attempt, so a retry chosen in the dialog gets a fresh budget of five
        // checks.
        isTry = true;
        tryCount = 0;

        ConnectWifi(ssid, pass, wpa);

        StartCoroutine(ConnectTry(successCallbackFunc, ssid, pass, wpa));
    }

    /// <summary>
    /// isTry keeps the ConnectTry loop running; tryCount holds the seconds waited, in steps of two.
    /// </summary>
    bool isTry = false;
    int tryCount = 0;

    /// <summary>
    /// "wifi_fail_yes" restarts the whole ConnectWifi flow, "wifi_fail_no" reports
    /// "connection_failed", and any other string is ignored.
    /// </summary>
    public void FromIOSMessage(string str)
    {
        switch (str)
        {
            case "wifi_fail_yes":
                GetInstance.ConnectWifi();       
                break;

            case "wifi_fail_no":
                GetInstance.successCallbackFunc("connection_failed");
                break;
        }
    }

    public void Connect(System.Action<string> successCallback)
    {
        successCallbackFunc = successCallback;

        ConnectWifi();
    }

    IEnumerator ConnectTry(System.Action<string> successCallback, string ssid, string pass, int wpa)
    {
        while (isTry)
        {
            // Checks come at roughly 2, 4, 6, 8 and 10 seconds; after the fifth failure tryCount
            // reaches 10 and the alert is shown.
            yield return new WaitForSeconds(2.0f);

            if (CheckConnect())
            {
                isTry = false;
                successCallback("connection_successful");
            }
            else
            {
                tryCount += 2;
                if (tryCount >= 10)
                {
                    isTry = false;

                    ShowReconnectAlert();
                }
            }
        }
    }

    private class WifiConnectPositiveButtonListener : AndroidJavaProxy
    {
        WifiManager mDialog;

        /// <summary>
        /// Implements Android's DialogInterface.OnClickListener, so a press on the Java dialog's
        /// button calls onClick in C#.
        /// </summary>
        public WifiConnectPositiveButtonListener(WifiManager d) : base("android.content.DialogInterface$OnClickListener")
        {
            mDialog = d;
        }
        public void onClick(AndroidJavaObject obj, int value)
        {
            // Runs on the Android UI thread; the answer reaches the Unity main thread as a message.
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").CallStatic("UnitySendMessage", "WifiManager", "FromIOSMessage", "wifi_fail_yes");
        }
    }

    private class WifiConnectNegativeButtonListener : AndroidJavaProxy
    {
        WifiManager mDialog;

        public WifiConnectNegativeButtonListener(WifiManager d) : base("android.content.DialogInterface$OnClickListener")
        {
            mDialog = d;
        }
        public void onClick(AndroidJavaObject obj, int value)
        {
            // Runs on the Android UI thread; the answer reaches the Unity main thread as a message.
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").CallStatic("UnitySendMessage", "WifiManager", "FromIOSMessage", "wifi_fail_no");
        }
    }

    /// <summary>
    /// Counts as connected only when the native connector reports Wi-Fi, the current SSID equals
    /// the stored one, and the network id is not -1.
    /// </summary>
    public bool ConnectedSSIDName()
    {
        bool bConnected = false;
        // Android's getSSID returns the name wrapped in double quotes, so the stored name is
        // quoted to compare equal.
        string ssid = "\"" + PlayerPrefs.GetString("wifi-ssid") + "\"";
        using (AndroidJavaObject curAct = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
        {
            AndroidJavaObject wifiService = curAct.Call<AndroidJavaObject>("getSystemService", "wifi");
            string connectedWifi = wifiService.Call<AndroidJavaObject>("getConnectionInfo").Call<string>("getSSID");
            int networkID= wifiService.Call<AndroidJavaObject>("getConnectionInfo").Call<int>("getNetworkId");

            AndroidJavaClass wificonnectctr = new AndroidJavaClass("com.mirebex.dev.wificonnectmodule.WifiConnector");
            bool isConnectWifi = wificonnectctr.CallStatic<bool>("isConnectedWifi", curAct);

            if (isConnectWifi == true && ssid == connectedWifi && networkID != -1)
            {
                bConnected = true;
            }
        }

        return bConnected;
    }
    /// <summary>
    /// The native call's int result is discarded; whether the join worked is learned only by
    /// polling ConnectedSSIDName.
    /// </summary>
    public void ConnectWifi(string ssid, string pass, int wpa)
    {
        using (AndroidJavaClass unitycls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject curAct = unitycls.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                AndroidJavaClass wificonnectctr = new AndroidJavaClass("com.mirebex.dev.wificonnectmodule.WifiConnector");
                wificonnectctr.CallStatic<int>("ConnectWifi", curAct, ssid, pass, wpa);
            }
        }
    }

    // get the major version of the current platform
    private static string GetPlatformVersion()
    {
        // Takes the last space-separated word of the OS description and returns the part before
        // its first dot; a description ending in "12.1" gives "12".
        string name = SystemInfo.operatingSystem;
        string[] splitName = name.Split();
        string namePart2 = splitName[splitName.Length - 1];
        string[] splitVersion = namePart2.Split('.');

        return splitVersion[0];
    }

    /// <summary>
    /// Title and message fall back to built-in English text unless PlayerPrefs holds
    /// "wifi-error-title" or "wifi-error".
    /// </summary>
    public void ShowReconnectAlert()
    {
        string title = "Network connection error";
        string message = "Please check you data or wifi connection and try again.";

        if (PlayerPrefs.HasKey("wifi-error-title") == true)
        {
            title = PlayerPrefs.GetString("wifi-error-title");
        }

        if (PlayerPrefs.HasKey("wifi-error") == true)
        {
            message = PlayerPrefs.GetString("wifi-error");
        }

        AndroidJavaClass uc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = uc.GetStatic<AndroidJavaObject>("currentActivity");
        // The dialog is built on the Android UI thread; setCancelable(false) means only YES or NO
        // can close it, and one of them must be pressed for a retry or a failure report to follow.
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject builder = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
            builder.Call<AndroidJavaObject>("setTitle", title);
            builder.Call<AndroidJavaObject>("setMessage", message);
            builder.Call<AndroidJavaObject>("setCancelable", false);

            builder.Call<AndroidJavaObject>("setPositiveButton", "YES", new WifiConnectPositiveButtonListener(this));
            builder.Call<AndroidJavaObject>("setNegativeButton", "NO", new WifiConnectNegativeButtonListener(this));

            AndroidJavaObject dialog = builder.Call<AndroidJavaObject>("create");
            dialog.Call("show");
        }));
    }
}
