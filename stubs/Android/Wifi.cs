// Stand-in for the device Wi-Fi: Android's WifiManager and the WifiConnector plugin; the networks in range are the player's setting.
using System.Collections.Generic;
using UnityEngine;

namespace Android
{
    public static class DeviceWifi
    {
        // SSID -> password of the networks in range (empty password: open network).
        public static Dictionary<string, string> InRange = new Dictionary<string, string>();
        public static string ConnectedSsid;
        public static float JoinDelay = 1;
        static Dictionary<string, int> ids = new Dictionary<string, int>();
        static string joining, joiningPass;
        static float joinAt;

        static DeviceWifi()
        {
            Host.OnFrame += Tick;
            Host.OnReset += () =>
            {
                InRange.Clear();
                ids.Clear();
                ConnectedSsid = joining = null;
            };
        }

        internal static int Id(string ssid)
        {
            int id;
            if (!ids.TryGetValue(ssid, out id)) ids[ssid] = id = ids.Count;
            return id;
        }

        // Joins JoinDelay game seconds later when the network is in range and the password fits.
        internal static void Join(string ssid, string pass, int security)
        {
            joining = ssid;
            joiningPass = pass;
            joinAt = Time.time + JoinDelay;
            Host.Print("[wifi] connecting to " + ssid + " (security " + security + ")");
        }

        static void Tick()
        {
            if (joining == null || Time.time < joinAt) return;
            string ssid = joining, pass;
            joining = null;
            if (InRange.TryGetValue(ssid, out pass) && (string.IsNullOrEmpty(pass) || pass == joiningPass))
            {
                ConnectedSsid = ssid;
                Host.Print("[wifi] connected to " + ssid);
            }
            else Host.Print("[wifi] could not connect to " + ssid);
        }
    }
}

namespace Android.android.net.wifi
{
    public class WifiManager
    {
        public WifiInfo getConnectionInfo() { return new WifiInfo(DeviceWifi.ConnectedSsid); }
    }

    public class WifiInfo
    {
        readonly string ssid;
        internal WifiInfo(string ssid) { this.ssid = ssid; }
        public string getSSID() { return ssid == null ? "<unknown ssid>" : "\"" + ssid + "\""; }
        public int getNetworkId() { return ssid == null ? -1 : DeviceWifi.Id(ssid); }
    }
}

namespace Android.com.mirebex.dev.wificonnectmodule
{
    public static class WifiConnector
    {
        public static bool isConnectedWifi(android.app.Activity context) { return DeviceWifi.ConnectedSsid != null; }

        // Returns the network id of the request, or -1 without an SSID; security 0 WEP/open, 1 WPA, 2 WPA2.
        public static int ConnectWifi(android.app.Activity context, string ssid, string pass, int security)
        {
            if (string.IsNullOrEmpty(ssid)) return -1;
            DeviceWifi.Join(ssid, pass, security);
            return DeviceWifi.Id(ssid);
        }

        public static int ConnectWifi(android.app.Activity context, string ssid, string pass, string security)
        {
            return ConnectWifi(context, ssid, pass, security == "WPA2" ? 2 : security == "WPA" ? 1 : 0);
        }
    }
}
