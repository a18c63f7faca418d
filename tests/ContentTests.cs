/*
 * Checks content downloads and server settings through the ServiceTest host: the service serves a
 * content folder, and tests drive the splash start and update dialog or call ContentDownloader and
 * ClientManager directly, then assert on PlayerPrefs, copied files and analytics. Each content
 * file is tracked by a name-version pref and a name-version-native-path pref, and
 * ContentDownloader's static paths are expected to follow them. Open and WithPass split the offer
 * before and after a pass is registered, and AssertDownloaded compares each stored file byte for
 * byte with its source in the served tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.android.app;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ContentTests : ServiceTest
{
    // What the service offers a guest without a pass, and what a pass adds.
    static readonly string[] Open = { "invitation", "lanyard", "invitation-marker.dat", "invitation-marker.xml", "lanyard-marker.dat", "lanyard-marker.xml", "invitation.mp4" };
    static readonly string[] WithPass = { "wifi", "unveil", "wifi-marker.dat", "wifi-marker.xml", "unveil-marker.dat", "unveil-marker.xml", "unveil-0.mp4", "unveil-1.mp4" };
    /// <summary>
    /// The served tree that AssertDownloaded compares downloads against.
    /// </summary>
    string content = Path.Combine(AppContext.BaseDirectory, "content");

    public override void Dispose()
    {
        // The package path set by the apk/obb test is cleared before base cleanup so it does not
        // carry into other tests.
        Host.PackagePath = null;
        base.Dispose();
    }

    /// <summary>First start: the splash, the update dialog the content check opens, then the main view.</summary>
    void StartUntilUpdateOffered()
    {
        Host.Start("Splash");
        Assert.True(Until(() => AlertDialog.Current != null), "no update dialog");
        Assert.True(AuthUser.UpdateEnable);
        // The dialog is open before rsvp becomes active, and UpdateEnable is already set then.
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp"));
    }

    void AssertDownloaded(params string[] files)
    {
        foreach (string f in files)
        {
            Assert.Equal("1.0.2", Pref(f + "-version"));
            string path = Pref(f + "-version-native-path");
            Assert.StartsWith(Application.persistentDataPath, path);
            // Single fails if a name occurs more than once in the content tree, so each expected
            // file must be unambiguous.
            Assert.Equal(File.ReadAllBytes(Directory.GetFiles(content, f, SearchOption.AllDirectories).Single()), File.ReadAllBytes(path));
        }
    }

    static void EventIn(double hours)
    {
        PlayerPrefs.SetString("dday_timezone", "America/New_York");
        // The event time is written five hours behind UTC and labelled America/New_York;
        // EventIn(23.9) stores UtcNow plus 18.9 hours as that wall-clock string.
        PlayerPrefs.SetString("dday_time", DateTime.UtcNow.AddHours(hours - 5).ToString("yyyy-MM-dd HH:mm:ss"));
    }

    [Fact]
    public void UpdateDialogDownloadsOfferedContentUntilNothingIsLeft()
    {
        Event["content"]["messages"]["update-available-title"] = "New AR content";
        Serve();
        StartUntilUpdateOffered();
        Assert.Equal("New AR content", AlertDialog.Current.Title);
        // The message text builds on the overridden title.
        Assert.Equal("New AR content is available. Wi-Fi is recommended. Do you want to update now?", AlertDialog.Current.Message);
        ARBtn ar = Find<ARBtn>();
        Assert.True(ar.badge.activeSelf);
        Run("dialog NO", "tap ARBtn.ARScene");
        // Refusing keeps the badge, and tapping AR only offers the same dialog again instead of
        // entering AR.
        Assert.Equal("New AR content", AlertDialog.Current.Title);

        Run("dialog YES", "tap ARBtn.ARScene");
        Assert.True(AuthUser.Updating);
        // Accepting and then tapping AR starts the download with the progress popup instead of a
        // dialog.
        Assert.Null(AlertDialog.Current);
        ContentUpdatePopup popup = Find<ContentUpdatePopup>();
        Assert.Equal("Downloading AR content...", popup.downloadText.text);
        Host.Step();
        // The popup is moved to the last sibling index so it draws over the rest of its parent.
        Assert.Equal(popup.transform.parent.childCount - 1, popup.transform.GetSiblingIndex());
        Assert.True(Until(() => !AuthUser.Updating));
        Assert.Equal("100%", popup.debugText.text);
        Host.Wait(1.1f);
        // About a second after reaching 100% the popup closes and the badge and update flag clear.
        Assert.False(popup.gameObject.activeSelf || ar.badge.activeSelf || AuthUser.UpdateEnable);
        Assert.Equal("rsvp", SceneManager.GetActiveScene().name);
        AssertDownloaded(Open);
        Assert.Equal(Pref("lanyard-version-native-path"), ContentDownloader.LanyardPath);
        // The static paths are taken from the stored prefs, not from fixed locations.
        Assert.Equal(Pref("invitation.mp4-version-native-path"), ContentDownloader.InvitationVideo0Path);
        Assert.Contains("user_property ar_lanyard_version=1.0.2", FirebaseAnalytics.Logged);

        // A pass saved by registration asks again: the Wi-Fi and unveil content is offered now.
        Register("Ada", "Lovelace", "ENGINEROOM");
        Assert.True(Until(() => AlertDialog.Current != null));
        Run("dialog YES");
        Assert.True(Until(() => !AuthUser.Updating));
        AssertDownloaded(WithPass);
        Assert.Equal(Pref("unveil-1.mp4-version-native-path"), ContentDownloader.UnveilVideo1Path);
        Assert.Contains("user_property ar_wifi_version=1.0.2", FirebaseAnalytics.Logged);
        Assert.Contains("user_property ar_unveil_version=1.0.2", FirebaseAnalytics.Logged);

        string answer = null;
        ContentDownloader.GetInstance.DownloadContentCheck(a => answer = a);
        Assert.True(Until(() => answer != null));
        // With every offered file at 1.0.2, a direct check answers disable.
        Assert.Equal("disable", answer);
    }

    [Fact]
    public void ChecksumMismatchFailsTheUpdateAndRetryFetchesTheRest()
    {
        string copy = ContentCopy();
        Serve(copy);
        StartUntilUpdateOffered();
        string xml = Path.Combine(copy, "lanyard", "marker", "lanyard-marker.xml");
        byte[] offered = File.ReadAllBytes(xml);
        // Serving a copy lets the marker xml change after the check, so its download no longer
        // matches what was offered.
        File.AppendAllText(xml, "<!-- changed after the check -->");

        Run("dialog YES");
        Assert.True(Until(() => !AuthUser.Updating));
        Assert.Equal("AR content update failed", AlertDialog.Current.Title);
        Host.Wait(1.1f);
        Assert.True(AuthUser.UpdateEnable && Find<ARBtn>().badge.activeSelf);
        Assert.False(PlayerPrefs.HasKey("lanyard-marker.xml-version"));
        // The failed update stays offered, and only the mismatched file lacks a version pref while
        // its sibling .dat is stored.
        Assert.Equal("1.0.2", Pref("lanyard-marker.dat-version"));

        File.WriteAllBytes(xml, offered);
        Run("dialog YES");
        // With the offered bytes restored, the retry queues only the one file still outstanding.
        Assert.Equal(1, ContentDownloader.DownloadMaxNumber);
        Assert.True(Until(() => !AuthUser.Updating));
        Assert.Equal("1.0.2", Pref("lanyard-marker.xml-version"));
        Assert.False(AuthUser.UpdateEnable);
        Assert.Null(AlertDialog.Current);
    }

    // Stored file version against the one in the offered URL: missing or older asks for the update, the same one is kept.
    [Theory]
    [InlineData(null, "enable")]
    [InlineData("1.0.2", "disable")]
    [InlineData("1.0.1", "enable")]
    public void ContentCheckComparesStoredVersions(string stored, string answer)
    {
        foreach (string f in Open)
        {
            PlayerPrefs.SetString(f + "-version", f == "lanyard-marker.xml" ? stored : "1.0.2");
            PlayerPrefs.SetString(f + "-version-native-path", "/stored/" + f);
        }
        // SetString cannot represent a never-stored version, so the null row deletes the key
        // instead.
        if (stored == null) PlayerPrefs.DeleteKey("lanyard-marker.xml-version");
        Serve();
        Connect();
        string got = null;
        ContentDownloader.GetInstance.DownloadContentCheck(a => got = a);
        Assert.True(Until(() => got != null));
        Assert.Equal(answer, got);
        // A kept file's stored path is adopted into the static path; a file still to be updated
        // leaves it empty, while the unchanged lanyard bundle keeps its path.
        Assert.Equal(stored == "1.0.2" ? "/stored/lanyard-marker.xml" : "", ContentDownloader.LanyardMarkerXmlPath);
        Assert.Equal("/stored/lanyard", ContentDownloader.LanyardPath);
    }

    [Theory]
    [InlineData("base.apk")]
    [InlineData("main.1.com.example.eventrsvp.obb")]
    public void FirstRunCopiesShippedDefaultsAndObbMarkers(string package)
    {
        // PackagePath selects an apk or obb package; only the obb case is expected to copy QCAR
        // markers.
        Host.PackagePath = Path.Combine(Data, package);
        // A wifi version already stored must not be replaced by a shipped default, nor its file
        // copied.
        PlayerPrefs.SetString("wifi-version", "1.0.2");
        ContentDownloader.GetInstance.Init();
        Host.Wait(1.5f);
        string files = Application.persistentDataPath, shipped = Host.StreamingAssetsFolder;
        Assert.Equal("1.0.1", Pref("invitation-version"));
        // The shipped invitation bundle is installed at 1.0.1 with its manifest beside the stored
        // path.
        Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "invitation/android/invitation.manifest")), File.ReadAllBytes(Pref("invitation-version-native-path") + ".manifest"));
        Assert.Equal(Pref("invitation-version-native-path"), ContentDownloader.InvitationPath);
        Assert.Equal("1.0.0", Pref("invitation.mp4-version"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(shipped, "video/invitation.mp4")), File.ReadAllBytes(ContentDownloader.InvitationVideo0Path));
        Assert.Equal("1.0.2", Pref("wifi-version"));
        Assert.False(File.Exists(Path.Combine(files, "wifi/android/wifi")));
        foreach (string marker in Directory.GetFiles(Path.Combine(shipped, "QCAR")))
        {
            string copy = Path.Combine(files, "QCAR", Path.GetFileName(marker));
            // Every shipped marker exists in persistent data exactly when the package is an obb.
            Assert.Equal(package.EndsWith(".obb"), File.Exists(copy));
            if (File.Exists(copy)) Assert.Equal(File.ReadAllBytes(marker), File.ReadAllBytes(copy));
        }
    }

    [Fact]
    public void TimetableCameraAndSettingsAreStoredAndSetThePhase()
    {
        Event["dday"]["date"] = -10;
        Event["scan-mode"] = 2;
        Serve();
        Connect();
        ClientManager cm = ClientManager.GetInstance;
        cm.ServerAPI_TIMETABLE();
        Reply("timetable");
        cm.ServerAPI_CAMERA();
        Reply("camera");
        cm.ServerAPI_S70();
        Reply("s70");
        cm.ServerAPI_S80();
        // Each request is answered with its named reply before the next one is sent.
        Reply("s80");

        // Converts a stored time string to minutes from now in UTC.
        Func<string, double> minutes = k => (Convert.ToDateTime(Pref(k)).ToUniversalTime() - DateTime.UtcNow).TotalMinutes;
        Assert.InRange(minutes("unveilTime"), -11, -9);
        Assert.InRange(minutes("wifiTime"), -71, -69);
        Assert.InRange(minutes("lanyardTime"), 49, 51);
        Assert.InRange(minutes("lanyardNoCheckTime"), 79, 81);
        // With date -10 the unveil is about ten minutes past and the others sit at fixed offsets:
        // wifi 60 minutes earlier, lanyard 60 after, lanyard no-check 90 after, end 180 after,
        // each within one minute.
        Assert.InRange(minutes("endTime"), 169, 171);
        Assert.Equal(60000, PlayerPrefs.GetInt("unveil-duration"));
        // Intervals are stored as integer milliseconds and scan-mode as given, while exposure
        // levels are floats and the raw camera JSON is kept too.
        Assert.Equal(new[] { 5000, 2000, 500, 3000, 2 }, new[] { "camera-refresh-interval", "camera-focus-interval", "camera-exposure-interval", "led-blink-interval", "scan-mode" }.Select(k => PlayerPrefs.GetInt(k)));
        Assert.Equal(-1f, PlayerPrefs.GetFloat("camera-exposure-level-start"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("camera-exposure-level-end"));
        Assert.Contains("\"blink-interval\"", Pref("camera-setting-json"));
        Assert.Equal("Watch your surroundings while using AR.", Pref("disclaimer-text"));
        Assert.InRange(minutes("disclaimer-to"), 169, 171);
        Assert.Equal("Europe/Madrid", Pref("disclaimer-timezone"));
        Assert.Equal(new[] { "EVENT_GUEST", "welcome2018", "WPA2", "Wi-Fi connection failed", "Connect manually", "Open the Wi-Fi settings and join EVENT_GUEST." },
            new[] { "wifi-ssid", "wifi-pass", "wifi-wpa", "wifi-error-title", "wifi-manual-connection-title", "wifi-manual-connection" }.Select(Pref));
    }

    [Fact]
    public void SavedPassIsDecodedThenCheckedInNearTheEvent()
    {
        Serve();
        Host.Start("Splash");
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp"));
        Host.Step();
        Register("Ada", "Lovelace", "ENGINEROOM");
        Assert.True(Until(() => Pref("qrimage") == "Y"));
        // Deleting encodedEmail leaves only the saved pass image, from which the next start must
        // recover the address.
        PlayerPrefs.DeleteKey("encodedEmail");

        // The pass image alone: the next start reads the e-mail from it, the one after checks the guest in, and later ones ask no more.
        for (int start = 1; start <= 3; start++)
        {
            Restart();
            Host.Start("Splash");
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp"));
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("ada.lovelace@example.com")), Pref("encodedEmail"));
            Assert.Equal(start == 1 ? "" : "Y", Pref("userCheck"));
            // The first start restores the encoded address without a check-in; from the second on,
            // userCheck is Y and the g70 count is 1.
            Assert.Equal(start == 1 ? 0 : 1, Args.Count(a => a.Status == "g70"));
        }
    }

    // The event that many hours ahead (negative: past); an e-mail the service does not know answers "N", which leaves userCheck unset.
    [Theory]
    [InlineData(23.9, true)]
    [InlineData(24.1, false)]
    public void CheckInIsAskedOnlyWithinADayOfTheEvent(double hours, bool asked)
    {
        Serve();
        Connect();
        PlayerPrefs.SetString("encodedEmail", Convert.ToBase64String(Encoding.UTF8.GetBytes("nobody@example.com")));
        EventIn(hours);
        Args.Clear();
        ContentDownloader.GetInstance.CheckEncodeEmail();
        Host.Wait(0.5f);
        // 23.9 hours is inside the window and one g70 request is answered 200; at 24.1 hours
        // nothing is sent.
        Assert.Equal(asked ? "g70:200" : "", Replies);
        Assert.False(PlayerPrefs.HasKey("userCheck"));
    }
}
