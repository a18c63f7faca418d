/*
 * Drives the player through the Splash and rsvp scenes against a served event, then checks the
 * scene changes, the stored preferences, the alert dialogs, panel visibility read from CanvasGroup
 * alpha, and the printed output. Each test edits the Event document before calling Open. Open
 * starts the service, gets a token through A10 and only then starts a scene, so any edit made
 * after Open is too late for start-up. The static helpers read the active scene name, the current
 * alert as text, and the first active object with a given name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.android.app;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RsvpTests : PlayerTest
{
    /// <summary>
    /// Every refused-registration alert begins with this text, followed by " / " and the message.
    /// </summary>
    const string Refused = "Request Failed";
    static string Scene { get { return SceneManager.GetActiveScene().name; } }
    /// <summary>
    /// With no alert open this returns an empty string, so Contains and Equal checks need no null
    /// test.
    /// </summary>
    static string Dialog { get { return AlertDialog.Current == null ? "" : AlertDialog.Current.ToString(); } }
    /// <summary>
    /// First throws when no active object has the name, so every helper built on it fails at once
    /// instead of returning null.
    /// </summary>
    static GameObject Obj(string name) { return Host.Live().First(g => g.name == name && g.activeInHierarchy); }
    static float Alpha(string name) { return Obj(name).GetComponent<CanvasGroup>().alpha; }
    /// <summary>
    /// A view counts as shown once its mask reaches 0.99 alpha, which allows for a fade that stops
    /// just short of 1.
    /// </summary>
    static bool Shown(ContentView v) { return v.maskgroup.alpha >= 0.99f; }
    static string Txt(string name) { return Obj(name).GetComponent<Text>().text; }
    /// <summary>
    /// The cells are the direct children of the video view's content parent, in display order.
    /// </summary>
    Transform[] Cells() { return Find<VideoView>().contentParent.Cast<Transform>().ToArray(); }

    // Starts a scene on a device that already holds a service token; ARLoading is an empty scene here.
    void Open(string scene = "rsvp")
    {
        // The service must be running before the token request below is sent.
        Serve();
        using (HttpClient http = new HttpClient())
        {
            // The form body is empty; the uid travels only in the header added next.
            HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, ClientManager.SERVER_HOST + ClientManager.A10) { Content = new FormUrlEncodedContent(new Dictionary<string, string>()) };
            req.Headers.Add("x-unpacked-uid", "device-1");
            // Blocks on the reply and stores the token found under result, so the scene starts
            // with a token already in place.
            JsonNode reply = JsonNode.Parse(http.Send(req).Content.ReadAsStringAsync().Result);
            PlayerPrefs.SetString("x-unpacked-token", (string)reply["result"]["x-unpacked-token"]);
        }
        PlayerPrefs.SetString("x-unpacked-uid", "device-1");
        // ARLoading is registered as a bare object, so a test that leaves for AR only needs to
        // check the scene name.
        Host.RegisterScene("ARLoading", () => new GameObject("ARLoading"));
        Host.Start(scene);
        // One step lets the scene's start-up code run before the test acts.
        Host.Step();
    }

    /// <summary>
    /// Sets the preferences a checked-in guest holds: the pass flag, the encoded email, and the
    /// event time and zone. The splash reads these when it chooses AR.
    /// </summary>
    void CheckedIn()
    {
        PlayerPrefs.SetString("qrimage", "Y");
        PlayerPrefs.SetString("encodedEmail", "YWRh");
        PlayerPrefs.SetString("dday_time", "2018-02-25 21:00:00");
        PlayerPrefs.SetString("dday_timezone", "Europe/Madrid");
    }

    [Fact]
    public void SplashPlaysItsVideoThenOpensRsvp()
    {
        Open("Splash");
        // The splash is still up after 2 seconds, moves to rsvp within 5 more, and records both
        // splash_view and a non-empty wifiTime.
        Host.Wait(2);
        Assert.Equal("Splash", Scene);
        Assert.True(Until(() => Scene == "rsvp", 5));
        Assert.Equal("YES", Pref("splash_view"));
        Assert.NotEqual("", Pref("wifiTime"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ATapSkipsOnlyASplashSeenBefore(bool seen)
    {
        // A tap only skips a splash whose splash_view flag is already YES; a first viewer stays on
        // Splash after the tap.
        if (seen) PlayerPrefs.SetString("splash_view", "YES");
        Open("Splash");
        Run("wait 0.5", "click 10 10", "wait 0.2");
        Assert.Equal(seen ? "rsvp" : "Splash", Scene);
    }

    [Theory]
    [InlineData(true, 30, "ARLoading")]
    [InlineData(true, 120, "rsvp")]
    [InlineData(true, -200, "rsvp")]
    [InlineData(false, 30, "rsvp")]
    public void SplashOpensARForACheckedInGuestDuringTheShow(bool checkedIn, int ddayInMinutes, string scene)
    {
        // The event date is given in minutes from now. Only a checked-in guest 30 minutes before
        // the show goes to ARLoading; at 120 minutes before, at 200 minutes after, or without a
        // pass, the splash goes to rsvp.
        Event["dday"]["date"] = ddayInMinutes;
        if (checkedIn) CheckedIn();
        Open("Splash");
        Assert.True(Until(() => Scene != "Splash", 6));
        Assert.Equal(scene, Scene);
        // The camera refresh interval becomes 5000 only when a pass is stored; otherwise the unset
        // default of 0 is read.
        Assert.Equal(checkedIn ? 5000 : 0, PlayerPrefs.GetInt("camera-refresh-interval"));
    }

    [Fact]
    public void SplashWaitsForAnUpdateAndForgetsItOnceGone()
    {
        CheckedIn();
        Open("Splash");
        // A startupdate event holds the splash: six seconds later it has still not moved.
        ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("startupdate", 0));
        Host.Wait(6);
        Assert.Equal("Splash", Scene);
        // Ending the update releases the splash within one second.
        ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("endupdate", 1));
        Assert.True(Until(() => Scene == "rsvp", 1));
        // With isWifi set, a second endupdate arriving on rsvp must leave the scene as it is.
        ContentDownloader.isWifi = true;
        ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("endupdate", 1));
        Host.Wait(0.5f);
        Assert.Equal("rsvp", Scene);
    }

    [Fact]
    public void MainViewMovesBetweenScreensAndOffersANewerVersion()
    {
        // A served Android version above the app's own raises the newer-version dialog on start.
        Event["app"]["android"] = "1.1";
        Open();
        Assert.True(Until(() => Dialog.Contains("newer version")));
        RegisterView reg = Find<RegisterView>();
        InfoView info = Find<InfoView>();
        VideoView video = Find<VideoView>();
        Assert.True(Until(() => Shown(info)));
        // A swipe down goes from info to register. A tap near the top then moves register to info
        // and info to video, and a tap near the bottom brings info back.
        Run("swipe down");
        Assert.True(Until(() => Shown(reg)));
        Run("click 540 100");
        Assert.True(Until(() => Shown(info)));
        Run("click 540 100");
        Assert.True(Until(() => Shown(video)));
        Run("click 540 1850");
        Assert.True(Until(() => Shown(info)));

        // OK prints a store link. After a pause and resume the dialog appears again, and CANCEL
        // makes the host request a quit.
        Run("dialog OK");
        Assert.True(Printed("[open url] market://details?id="));
        Run("pause", "resume");
        Assert.True(Until(() => Dialog.Contains("newer version")));
        Run("dialog CANCEL");
        Assert.True(Host.QuitRequested);
    }

    [Theory]
    [InlineData("1.0", "1.0", false)]
    [InlineData("1.10", "1.9", false)]
    [InlineData("1.9", "1.10", true)]
    [InlineData("1.0.9", "1.0.10", true)]
    public void OnlyANewerVersionAsks(string app, string server, bool asks)
    {
        // Versions compare part by part as numbers, not as text. So 1.10 against 1.9 stays silent
        // and 1.9 against 1.10 asks; a three-part version is compared the same way, so 1.0.9
        // against 1.0.10 asks.
        Application.version = app;
        Event["app"]["android"] = server;
        Open();
        Host.Wait(2);
        // Reset before the assertions, so a failing row does not leave its version for later
        // tests.
        Application.version = "1.0";
        Assert.Equal(asks, Dialog.Contains("newer version"));
        // No row may print an exception, including rows whose versions differ in length.
        Assert.False(Printed("[exception]"));
    }

    [Fact]
    public void EventInfoShowsTextsCountdownAndStream()
    {
        Open();
        Assert.True(Until(() => Txt("feature_text") == "Launch event, main hall"));
        // One more step lets the door text and countdown fill in after the feature text appears.
        Host.Step();
        Assert.Equal("Doors open one hour before the show", Txt("door_text"));
        Assert.Equal("0", Txt("dday_day"));
        // Zero days and a time in the 01h 5xm range, so the served event starts a little under two
        // hours after Open.
        Assert.Matches(@"^01h : 5\dm : \d\ds$", Txt("dday_time"));
        Assert.Equal(1, Alpha("clock"));
        Assert.Equal(0, Alpha("livestream"));
        // SwapView flips which of the clock and livestream panels is visible.
        Run("tap InfoView.SwapView");
        Assert.Equal(0, Alpha("clock"));
        Assert.Equal(1, Alpha("livestream"));

        // The one-second wait lets the swap settle before the popup opens.
        Run("wait 1", "tap InfoView.OpenStreamPopup");
        Assert.Equal(1, Alpha("LiveStreamPopup"));
        Run("tap LiveStreamPopup.LiveStream");
        // With the default live state the stream button only shows an about-to-begin dialog, and
        // OK closes it.
        Assert.True(Until(() => Dialog.Contains("about to begin")));
        Run("dialog OK");
        Assert.Equal("", Dialog);
    }

    [Theory]
    [InlineData("ON_UNPK", 0, 1)]
    [InlineData("FINISH", 1, 0)]
    public void EventStatusPicksClockOrLiveAndFinishClosesThePopup(string status, float clock, float popup)
    {
        // ON_UNPK shows livestream instead of the clock and leaves the popup open. FINISH shows
        // the clock and closes the popup once the view is left and entered again by the two
        // swipes.
        Event["dday"]["status"] = status;
        Open();
        Assert.True(Until(() => Txt("feature_text") != "" && Shown(Find<InfoView>())));
        Run("tap InfoView.OpenStreamPopup");
        Run("swipe down", "swipe up");
        Host.Wait(1);
        Assert.Equal(clock, Alpha("clock"));
        Assert.Equal(1 - clock, Alpha("livestream"));
        Assert.Equal(popup, Alpha("LiveStreamPopup"));
    }

    [Theory]
    [InlineData(false, "LIVEON", "[open url] https://www.youtube.com/watch?v=live0000001")]
    [InlineData(false, "VODREADY", "replay of the live stream")]
    [InlineData(false, "FINISH", "Finished.")]
    [InlineData(true, "VODON", "[open url] https://www.youtube.com/watch?v=live3600001")]
    [InlineData(true, "VODREADY", "replay of the live stream")]
    [InlineData(true, "FINISH", "Finished.")]
    public void LiveStateOpensTheStreamOrTellsWhy(bool threeSixty, string state, string expected)
    {
        // Only the button under test gets the state; the other kind is OFF. A normal live opens
        // its link on LIVEON and a 360 live on VODON, while VODREADY and FINISH print a reason
        // instead.
        Event["live"]["state"] = threeSixty ? "OFF" : state;
        Event["live"]["360state"] = threeSixty ? state : "OFF";
        Open();
        Run(threeSixty ? "tap LiveStreamPopup.LiveStream360" : "tap LiveStreamPopup.LiveStream");
        Assert.True(Until(() => Printed(expected)));
    }

    [Fact]
    public void RegistrationSavesThePassAndShowsItAgain()
    {
        Open();
        Register("Ada", "Lovelace", "ENGINEROOM");
        // The policy popup opens; the detail button prints the privacy page, and closing hides the
        // popup again.
        Run("tap RegisterView.OpenPolicyPopup");
        Assert.Equal(1, Alpha("PolicyPopup"));
        Run("tap PolicyPopup.OpenPolicyDetail", "tap RegisterView.ClosePolicyPopup");
        Assert.True(Printed("privacy.html"));
        Assert.Equal(0, Alpha("PolicyPopup"));

        // A successful registration sets qrimage to Y, writes qrimage.png to persistent data,
        // stores the encoded email, and swaps the form for a 256-pixel QR image.
        Assert.True(Until(() => Pref("qrimage") == "Y"));
        string file = Path.Combine(Application.persistentDataPath, "qrimage.png");
        Assert.True(File.Exists(file));
        Assert.Equal("YWRhLmxvdmVsYWNlQGV4YW1wbGUuY29t", Pref("encodedEmail"));
        Assert.Equal(1, Alpha("qrcode"));
        Assert.Equal(0, Alpha("form"));
        Assert.Equal(256, Obj("qrimage").GetComponent<Image>().sprite.texture.width);

        // Restarting rsvp rebuilds the pass from storage: the QR image is back and the form stays
        // hidden.
        Host.Start("rsvp");
        Assert.True(Until(() => Alpha("qrcode") == 1 && Obj("qrimage").GetComponent<Image>().sprite != null));
        Assert.Equal(0, Alpha("form"));
    }

    [Theory]
    [InlineData("", "Lovelace", "ENGINEROOM", "Incorret name")]
    [InlineData("Ada", "Lovelace", "ENGINE", "Incorrect passcode, please check your passcode again. If")]
    [InlineData("Ada", "Lovelace", "ENGINE0ROOM", "Incorrect passcode, please check your passcode again. If")]
    public void RegistRefusesABadFormWithAnAlertAndSendsNothing(string first, string surname, string passcode, string alert)
    {
        Open();
        Register(first, surname, passcode);
        Host.Wait(2);
        // Exactly one alert was ever shown, and no email was stored, so nothing reached the
        // service.
        Assert.Single(AlertDialog.Shown);
        Assert.StartsWith(Refused + " / " + alert, Dialog);
        Assert.Equal("", Pref("encodedEmail"));
    }

    [Fact]
    public void ARefusedRegistrationShowsTheServersMessage()
    {
        Open();
        // This passcode passes the local check but the service refuses it. Its message is shown
        // with a single OK button, and the form stays up.
        Register("Ada", "Lovelace", "WRONGPASS");
        Assert.True(Until(() => Dialog.StartsWith(Refused)));
        Assert.Equal(Refused + " / Incorrect passcode, please check your passcode again. / [OK]", Dialog);
        Assert.Equal(1, Alpha("form"));
        Assert.Equal(0, Alpha("qrcode"));
    }

    [Fact]
    public void ClosedRegistrationShowsTheNoticeInsteadOfTheForm()
    {
        // With registration closed, a stored register Y is overwritten with N, and the register
        // screen shows the dimmed notice instead of the form.
        Event["registration"]["open"] = false;
        PlayerPrefs.SetString("register", "Y");
        Open();
        Run("swipe down");
        Assert.True(Until(() => Txt("dimmtext") == "Registration opens soon. Please check back later."));
        Assert.Equal(0, Alpha("form"));
        Assert.Equal(1, Alpha("dimm"));
        Assert.Equal("N", Pref("register"));
    }

    [Fact]
    public void VideosShowOneCellEachWithDotsAndLinks()
    {
        Open();
        // Three served videos give three cells. The indicator holds one inactive dot per video
        // plus the active dot, which is appended last as child 3.
        Assert.True(Until(() => Cells().Length == 3));
        Assert.Equal(new[] { "Event teaser", "The camera, reimagined", "Countdown to Barcelona" }, Cells().Select(c => c.GetComponentsInChildren<Text>()[0].text));
        Assert.Equal("2018.02.10", Cells()[1].GetComponentsInChildren<Text>()[1].text);
        VideoIndicator dots = Find<VideoIndicator>();
        Assert.Equal(new[] { "inactivedot(Clone)", "inactivedot(Clone)", "inactivedot(Clone)", "activedot(Clone)" }, dots.transform.Cast<Transform>().Select(t => t.name));
        Transform active = dots.transform.GetChild(3);
        // The active dot starts at x = -56 over the first video and moves to 0 after one swipe
        // left, a step of 56 per video.
        Assert.Equal(-56, active.localPosition.x);

        Run("swipe up");
        Assert.True(Until(() => Shown(Find<VideoView>())));
        Run("tap VideoView.PlayVideo");
        Assert.True(Printed("[open url] https://www.youtube.com/watch?v=teaser00001"));
        Run("swipe left", "wait 1", "tap VideoView.PlayVideo");
        Assert.True(Printed("[open url] https://www.youtube.com/watch?v=camera00002"));
        Assert.Equal(0, active.localPosition.x);
        // After rounding, only the centred cell's text group is visible.
        Assert.Equal(new[] { 0f, 1f, 0f }, Cells().Select(c => Mathf.Round(c.GetComponent<ContentCircleContainer>().textgroup.alpha)));
        Assert.Equal(2, Cells()[0].GetComponent<ContentCircleContainer>().thumb.sprite.texture.width);
    }

    [Fact]
    public void PlayOpensNothingBeforeAListArrives()
    {
        // An empty video list must leave Play with nothing to open.
        Event["videos"] = new JsonArray();
        Open();
        Run("swipe up");
        Assert.True(Until(() => Shown(Find<VideoView>())));
        Run("tap VideoView.PlayVideo");
        Assert.False(Printed("[open url]"));
    }

    [Fact]
    public void AnUnchangedListIsNotRebuiltButARestartBuildsItOnce()
    {
        Open();
        Assert.True(Until(() => Cells().Length == 3));
        Transform first = Cells()[0];
        // Asking for an unchanged list again keeps the existing cells. Unity's overloaded null
        // check makes the first cell compare equal to null if it were destroyed.
        ClientManager.GetInstance.ServerAPI_S20();
        Host.Wait(1);
        Assert.True(first != null);
        Assert.Equal(3, Cells().Length);

        // After a restart the list is built once: a second later there are still three cells and
        // four dots, not duplicates.
        Host.Start("rsvp");
        Assert.True(Until(() => Cells().Length == 3));
        Host.Wait(1);
        Assert.Equal(3, Cells().Length);
        Assert.Equal(4, Find<VideoIndicator>().transform.childCount);
    }
}
