/*
 * Tests the Wi-Fi step of AR: the marker flies toward the camera, a tap connects to the stored
 * network, the guide animation plays, and the join routine checks several times before it asks to
 * retry. WifiMarker enters the Wi-Fi phase and places the marker. Join records the single result
 * string the join routine reports, which stays null until then.
 */
using Android;
using Android.android.app;
using UnityEngine;
using Vuforia;
using Xunit;

public class WifiTests : ServiceTest
{
    string result;
    void Join() { WifiManager.GetInstance.Connect(r => result = r); }
    static string Text() { return UnityEngine.Object.FindObjectOfType<WifiTargetMapper>().connectText.text; }

    // AR entered in the Wi-Fi phase, with the Wi-Fi marker 6 units before the camera.
    WifiTargetMapper WifiMarker()
    {
        Enter("wifi");
        GameObject.Find("wifi").transform.position = new Vector3(0, 0, 6);
        return Find<WifiTargetMapper>();
    }

    [Fact]
    public void WifiMarkerFliesInThenATapInTheCentreJoinsTheStoredNetwork()
    {
        Serve();
        Connect();
        DeviceWifi.InRange["EVENT_GUEST"] = "welcome2018";
        WifiTargetMapper m = WifiMarker();
        // Connecting fetches the event network's SSID and security type into preferences.
        Assert.True(Until(() => Pref("wifi-ssid") == "EVENT_GUEST" && Pref("wifi-wpa") == "WPA2"));
        Run("see wifi", "wait 1.5");
        // After 1.5 seconds the marker is between 4 and 5 units from the camera, and taps are
        // ignored until it settles.
        Assert.InRange(m.transform.position.z, 4, 5);
        Assert.Equal("Wifi_First", m.wifiAnimator.CurrentState);
        Assert.False(m.touchIndicator.gameObject.activeSelf);
        Run("click 540 960");
        Assert.Equal("", Text());

        Run("wait 1.6");
        // After 3.1 seconds in all the marker rests at 3 and shows the touch indicator, and only
        // now does a tap connect.
        Assert.Equal(3, m.transform.position.z, 2);
        Assert.True(m.touchIndicator.gameObject.activeSelf);
        Run("click 540 960");
        Assert.Equal("Connecting...", Text());
        Assert.True(m.wifiLoading.activeSelf);
        // WPA2 is passed to the plugin as security code 2.
        Assert.True(Printed("[wifi] connecting to EVENT_GUEST (security 2)"));
        Assert.True(Until(() => Text() == "Connected !", 3));
        Assert.Equal("Wifi_Connected", m.wifiAnimator.CurrentState);
        Assert.False(m.wifiLoading.activeSelf);

        // Seeing the marker again after a connection goes straight to Wifi_Ready at the resting
        // depth, without the indicator.
        Run("lose wifi", "see wifi");
        Assert.Equal("Wifi_Ready", m.wifiAnimator.CurrentState);
        Assert.Equal(3, m.transform.position.z, 2);
        Assert.False(m.touchIndicator.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(540, 960, true)]
    [InlineData(540, 1505, false)]
    public void OnlyATapInTheCentredSquareConnects(int x, int y, bool connects)
    {
        WifiMarker();
        // On this screen y = 960 is the centre, while y = 1505 falls below the centred square.
        Run("see wifi", "wait 3.2", "click " + x + " " + y);
        Assert.Equal(connects ? "Connecting..." : "", Text());
    }

    [Theory]
    [InlineData(false, "connection_successful", "Connected !")]
    [InlineData(false, "already_connected", "Connected !")]
    [InlineData(true, "connection_failed", "Connecting Failed !")]
    [InlineData(true, "not_supported", "Connecting Failed !")]
    [InlineData(true, "unknown", "Connected !")]
    [InlineData(false, "unknown", "Connecting Failed !")]
    public void ResultMessageDecidesTheTextShown(bool connectedBefore, string message, string text)
    {
        WifiTargetMapper m = WifiMarker();
        Run("see wifi");
        if (connectedBefore) m.OnWifiConnected("connection_successful");
        m.OnWifiConnected(message);
        Assert.Equal(text, Text());
    }

    [Fact]
    public void WifiGuideMovesToTheCameraLoopsAndLoadsAfterATap()
    {
        WifiMarker();
        Run("see wifi", "wait 0.9");
        WifiAnimationControl w = Find<WifiAnimationControl>();
        Animator a = w.GetComponent<Animator>();
        // The pivot starts at depth 0, and the first tap is ignored while it moves.
        Assert.Equal(0, w.wifiPivot.localPosition.z, 3);
        Run("tap WifiAnimationControl.onClick");
        Assert.False(w.loadingObject.activeSelf);

        Run("wait 2");
        // Two seconds in, the pivot is at 2.33 and still moving; it reaches 1, and then the tap
        // guide and loading canvas turn on.
        Assert.Equal(2.33f, w.wifiPivot.position.z, 2);
        Run("wait 2.2");
        Assert.Equal(1, w.wifiPivot.position.z, 2);
        Assert.True(w.guideTap.enabled && w.loadingCanvas.enabled && !w.isRestrictClick);
        Assert.Equal("Wifi_animation", a.CurrentState);
        Run("wait 3");
        // The guide loops: three seconds later its normalized time has passed 1, reaching 1.43.
        Assert.Equal(1.43f, a.GetCurrentAnimatorStateInfo(0).normalizedTime, 2);

        Run("tap WifiAnimationControl.onClick", "wait 1");
        Assert.False(w.guideTap.enabled);
        Assert.True(w.loadingObject.activeSelf);
        // A tap freezes the animation at half way with speed 0 and shows the loading object.
        Assert.Equal(0, a.speed);
        Assert.Equal(0.5f, a.GetCurrentAnimatorStateInfo(0).normalizedTime, 3);
        Run("wait 4.1");
        Assert.False(w.loadingObject.activeSelf || w.loadingCanvas.enabled);
        // About four seconds later the loading parts hide and the animation resumes at normal
        // speed near its end.
        Assert.Equal(1, a.speed);
        Assert.InRange(a.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.9f, 1.05f);

        Run("lose wifi");
        Assert.False(w.gameObject.activeSelf);
    }

    [Fact]
    public void AlreadyJoinedReportsAtOnce()
    {
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        DeviceWifi.ConnectedSsid = "EVENT_GUEST";
        Join();
        // A device already on the stored network reports at once without trying to connect.
        Assert.Equal("already_connected", result);
        Assert.False(Printed("[wifi] connecting"));
    }

    [Fact]
    public void JoinedJustBeforeTheFifthCheckStillSucceeds()
    {
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        DeviceWifi.InRange["EVENT_GUEST"] = "";
        float delay = DeviceWifi.JoinDelay, start = Time.time;
        // Checks appear to run every 2 seconds, so a 9-second join is seen at the fifth check,
        // about 10 seconds after Join.
        DeviceWifi.JoinDelay = 9;
        try
        {
            Join();
            Assert.True(Until(() => result != null, 12));
        }
        finally { DeviceWifi.JoinDelay = delay; }
        Assert.Equal("connection_successful", result);
        Assert.InRange(Time.time - start, 10, 10.2f);
        Assert.Null(AlertDialog.Current);
    }

    [Fact]
    public void NotJoinedAfterFiveChecksAsksToRetry()
    {
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        PlayerPrefs.SetString("wifi-pass", "welcome2018");
        float start = Time.time;
        Join();
        Assert.True(Until(() => AlertDialog.Current != null, 12));
        // With no network in range, an alert appears after the fifth check and the result stays
        // null until it is answered.
        Assert.InRange(Time.time - start, 10, 10.2f);
        Assert.Null(result);
        Assert.Equal("Network connection error", AlertDialog.Current.Title);
        Run("dialog NO");
        // Answering NO reports connection_failed.
        Assert.Equal("connection_failed", result);

        // Stored texts replace the alert's default title and message.
        PlayerPrefs.SetString("wifi-error-title", "Wi-Fi connection failed");
        PlayerPrefs.SetString("wifi-error", "Retry?");
        result = null;
        Join();
        Assert.True(Until(() => AlertDialog.Current != null, 12));
        Assert.Equal("Wi-Fi connection failed / Retry? / [YES] [NO]", AlertDialog.Current.ToString());
        DeviceWifi.InRange["EVENT_GUEST"] = "welcome2018";
        // Clears the output so Printed sees only the retry.
        Output.Clear();
        Run("dialog YES");
        Assert.True(Printed("[wifi] connecting to EVENT_GUEST"));
        // YES tries again, and with the network now in range it succeeds within 3 seconds.
        Assert.True(Until(() => result != null, 3));
        Assert.Equal("connection_successful", result);
    }

    [Theory]
    [InlineData("WPA", 1)]
    [InlineData("WPA2", 2)]
    [InlineData(null, 0)]
    public void SecurityNameMapsToThePluginCode(string security, int code)
    {
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        // Without a stored security name the plugin gets code 0.
        if (security != null) PlayerPrefs.SetString("wifi-wpa", security);
        Join();
        Assert.True(Printed("[wifi] connecting to EVENT_GUEST (security " + code + ")"));
    }
}
