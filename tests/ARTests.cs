/*
 * Exercises the AR scenes end to end through the PlayerTest host: each test sets a phase or server
 * prefs, starts a scene, drives scripted taps, marker sightings, orientation changes and key
 * presses, then asserts on live objects, the ARContentManager singleton, the camera device's
 * recorded torch calls and the analytics log. The static helpers below read shared singletons, so
 * an assertion sees whatever state the earlier steps of the same test left there. Loading, mapping
 * and scene changes finish over later frames, which is why tests step the host or poll with Until
 * before checking results.
 */
using System;
using System.IO;
using System.Linq;
using Android.android.app;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class ARTests : PlayerTest
{
    /// <summary>
    /// Finds a live object by exact name; First throws when nothing matches, so an absent object
    /// fails the test at the lookup rather than as a null reference later.
    /// </summary>
    static GameObject Obj(string name) { return Host.Live().First(g => g.name == name); }
    static ARContentManager Content { get { return GenericSingletonClass<ARContentManager>.Instance; } }
    static CameraDevice Camera { get { return CameraDevice.Instance; } }
    /// <summary>
    /// ToArray takes a snapshot of the analytics lines recorded so far, so each Assert.Contains
    /// works on a fixed list.
    /// </summary>
    static string[] Logged { get { return Firebase.Analytics.FirebaseAnalytics.Logged.ToArray(); } }

    [Fact]
    public void ArButtonLoadsTheLivePhaseContentAndUnloadsTheLoadingScene()
    {
        Serve();
        Phase("lanyard");
        Host.Start("rsvp");
        Host.Step();
        // AR is entered twice from the same rsvp scene, so the second entry must load the lanyard
        // content and return just like the first.
        for (int entry = 0; entry < 2; entry++)
        {
            Run("tap ARBtn.ARScene");
            // Both conditions are needed: the mapper can exist while the loader flag is still set,
            // and only after it clears are the scene list and bundle list final.
            Assert.True(Until(() => Find<LanyardTargetMapper>() != null && !ARLoader.bIsLoading));
            // Only ARScene remains, and neither the loader nor the invitation-phase galaxy mapper
            // may survive the switch.
            Assert.Equal(new[] { "ARScene" }, Host.SceneNames());
            Assert.Null(Find<ARLoader>());
            Assert.Null(Find<TargetMapperGalaxy>());
            Assert.Equal(ContentDownloader.LanyardPath, Content.GetBundleList().Single().filepath);
            Assert.True(Until(() => Find<TargetEventHandler>() != null));
            // Sorting the trackable names makes the comparison independent of the order
            // FindObjectsOfType returns them in.
            Assert.Equal(new[] { "lanyard", "lanyard2" }, UnityEngine.Object.FindObjectsOfType<ImageTargetBehaviour>().Select(t => t.TrackableName).OrderBy(n => n));
            // Escape backs out of AR; one second is allowed for the scene change to rsvp.
            Run("key Escape", "wait 1");
            Assert.Equal("rsvp", SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void AGuestWhoRefusedTheUpdateSeesTheShippedWifiContent()
    {
        // The event's dday date is set before Serve so the startup below sees it.
        Event["dday"]["date"] = 30;
        Serve();
        Host.Start("Splash");
        Assert.True(Until(() => AlertDialog.Current != null));
        // Refusing the update leaves nothing downloaded, so the later AR start can only use
        // content under streamingAssetsPath.
        Run("dialog NO");
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp"));
        Host.Step();
        Register("Ada", "Lovelace", "ENGINEROOM");
        // The qrimage pref turning Y shows the pass was saved, which the restart below depends on.
        Assert.True(Until(() => Pref("qrimage") == "Y"));

        Restart();
        Host.Start("Splash");
        // After the restart the wait is on AR objects rather than on rsvp, because this start is
        // expected to open AR content directly.
        Assert.True(Until(() => Find<TargetEventHandler>() != null && !ARLoader.bIsLoading));
        Assert.All(Content.GetBundleList(), b => Assert.StartsWith(Application.streamingAssetsPath, b.filepath));
        // The wifi phase registers three targets: wifi plus both unveil markers.
        Assert.Equal(new[] { "unveil_ready", "unveil_start", "wifi" }, UnityEngine.Object.FindObjectsOfType<ImageTargetBehaviour>().Select(t => t.TrackableName).OrderBy(n => n));
        // The guide is dismissed first so the wifi sighting can show its icon.
        Run("tap ARManager.SetEnableGuide False", "see wifi");
        Assert.True(Obj("WifiIcon").GetComponent<Renderer>().enabled);
    }

    [Theory]
    [InlineData("invitation", "invitaton", "invitation")]
    [InlineData("wifi", "wifi unveil", "wifi unveil")]
    [InlineData("unveil", "unveil", "unveil")]
    [InlineData("lanyard", "lanyard", "lanyard")]
    public void LoaderRegistersTheBundlesAndMarkersOfTheLivePhase(string phase, string bundles, string markers)
    {
        Serve();
        Phase(phase);
        Host.Start("ARLoading");
        Host.Step();
        // Filenames are space-joined in list order, so the expected strings also fix the order in
        // which bundles and markers are registered.
        Assert.Equal(bundles, string.Join(" ", Content.GetBundleList().Select(b => b.filename)));
        Assert.Equal(markers, string.Join(" ", Content.GetMarkerList().Select(b => b.filename)));
        // Bundle paths are reported under Application.streamingAssetsPath; mapping them onto the
        // host's streaming folder checks that each file really exists, with the path as the
        // failure message.
        Assert.All(Content.GetBundleList(), b => Assert.True(File.Exists(b.filepath.Replace(Application.streamingAssetsPath, Host.StreamingAssetsFolder)), b.filepath));
        // Markers are checked as Vuforia datasets rather than as single files.
        Assert.All(Content.GetMarkerList(), m => Assert.True(DataSet.Exists(m.filepath), m.filepath));
    }

    [Fact]
    public void SessionMapsTheMarkersOnceVuforiaStartsAndFollowsTheDevice()
    {
        Phase("invitation");
        Host.Start("ARLoading");
        Host.Wait(0.1f);
        // A tenth of a second in, the loader is still busy and Vuforia is still disabled, so the
        // portrait guide is checked fading in from zero.
        Assert.True(ARLoader.bIsLoading && !VuforiaBehaviour.Instance.enabled);
        Assert.Equal(0, Obj("PortraitGuide").GetComponent<CanvasGroup>().alpha);
        Assert.True(Until(() => Obj("PortraitGuide").GetComponent<CanvasGroup>().alpha >= 1));
        // Vuforia is enabled only once the guide has fully faded in.
        Assert.True(VuforiaBehaviour.Instance.enabled);
        Host.Wait(0.2f);
        GameObject target = Obj("invitation");
        // Once mapped, the invitation target's event handler has exactly one receiver, the galaxy
        // mapper.
        Assert.Same(Find<TargetMapperGalaxy>(), target.GetComponent<TargetEventHandler>().eventReceivers.Single());
        Assert.NotNull(target.GetComponent<TurnOffBehaviour>());
        Assert.Equal(0.5f, target.GetComponent<TargetSmooth>().smoothRate);
        // mappingCount of 1 shows the marker list was mapped once, not once per frame.
        Assert.Equal(1, Content.mappingCount);
        Assert.StartsWith("Get more information\n", Obj("PortraitGuide").GetComponentInChildren<Text>().text);
        ContentDownloader.isLanyard = true;
        Host.Step();
        // The guide text follows ContentDownloader.isLanyard: setting it and stepping one frame is
        // enough to change how the text ends.
        Assert.EndsWith("\nlooks in your hand", Obj("PortraitGuide").GetComponentInChildren<Text>().text);

        Run("tap ARManager.SetEnableGuide False", "see invitation");
        // Seeing the invitation marker logs an event with item_id ar1-2 and the galaxy item name.
        Assert.Contains(Logged, l => l.EndsWith("item_id=ar1-2 item_name=" + UnpackFirebaseAnalytics.ITEM_NAME_AR_GALAXY));
        Run("orient LandscapeLeft");
        Assert.True(Obj("LandscapeCanvas").activeSelf && !Obj("PortraitCanvas").activeSelf);
        // Landscape left swaps the canvases and turns the horizon UI to 180 degrees, compared to
        // one decimal place.
        Assert.Equal(180, Obj("HorizonUI").transform.localEulerAngles.z, 1);
        Run("orient FaceUp", "orient Portrait");
        // Passing through FaceUp before Portrait must still end in the portrait layout with
        // bLandscape cleared.
        Assert.True(Obj("PortraitCanvas").activeSelf && !Obj("LandscapeCanvas").activeSelf && !ARManager.bLandscape);
        Run("key Escape", "wait 1");
        Assert.True(Printed("LoadScene rsvp"));
        // Leaving AR requests rsvp and leaves the torch off.
        Assert.False(Camera.Torch);
    }

    // Seen; lost after being tracked; lost while never tracked.
    [Theory]
    [InlineData("see", true)]
    [InlineData("see lose", false)]
    [InlineData("lose", false)]
    public void TargetEventHandlerTellsItsMappersFoundOnlyForSeenStates(string moves, bool found)
    {
        Enter("invitation");
        // Earlier TrackingLost lines are counted first so only those caused by the moves below are
        // compared.
        int lost = Output.Count(l => l == "TrackingLost invitation");
        foreach (string move in moves.Split(' ')) Run(move + " invitation");
        Assert.Equal(found, Obj("Galaxy").activeSelf);
        // A run ending in a sighting adds no TrackingLost line; both lost cases, tracked before or
        // never tracked, add exactly one.
        Assert.Equal(found ? lost : lost + 1, Output.Count(l => l == "TrackingLost invitation"));
    }

    [Theory]
    [InlineData(true, null, false, false)]
    [InlineData(false, null, false, true)]
    [InlineData(false, "invitation", false, false)]
    [InlineData(false, null, true, false)]
    public void TargetOverlaysShowOnlyWithoutGuideTargetOrUnveilShow(bool guide, string seen, bool unveilShow, bool shown)
    {
        // The second argument is the negation of guide: overlays show only when the guide is off,
        // nothing is seen and unveilShow is false.
        Enter("invitation", !guide);
        ARManager.unveilShow = unveilShow;
        if (seen != null) Run("see " + seen);
        // One step lets both overlays react to the flags set above.
        Host.Step();
        Assert.Equal(shown, Obj("PortraitTargetMode").activeSelf);
        Assert.Equal(shown, Obj("LandscapeTargetMode").activeSelf);
    }

    [Fact]
    public void CaptureFlashesSavesIntoTheAlbumAndKeepsTheThumbnailAfterResume()
    {
        Enter("invitation");
        ARManager ar = Find<ARManager>();
        Assert.False(Obj("PortraitGalleryButton").activeSelf);
        // A tenth of a second into the capture both canvases are hidden, keeping the UI out of the
        // image, while the flash overlay is visible.
        Run("tap ARManager.DoScreenCapture", "wait 0.1");
        Assert.False(ar.portraitCanvas.enabled || ar.landscapeCanvas.enabled);
        Assert.True(ar.flashImage.color.a > 0);
        // The save finishes within two seconds, which is what reveals the gallery button.
        Assert.True(Until(() => Obj("PortraitGalleryButton").activeSelf, 2));
        string album = Directory.GetDirectories(Path.Combine(Data, "Gallery")).Single();
        // The capture is the only file in the only album folder under Data/Gallery, and
        // last_thumb_image holds its path.
        Assert.Equal(Directory.GetFiles(album).Single(), Pref("last_thumb_image"));
        Assert.True(ar.portraitCanvas.enabled && ar.landscapeCanvas.enabled);
        Assert.Equal(0, ar.flashImage.color.a);
        // After pause and resume both gallery buttons return and the thumbnail is reloaded at a
        // width of 1080 pixels.
        Run("pause", "resume", "wait 0.2");
        Assert.True(Obj("PortraitGalleryButton").activeSelf && Obj("LandscapeGalleryButton").activeSelf);
        Assert.Equal(1080, ar.thumbNails[0].sprite.texture.width);
        Run("tap ARManager.GoGallery");
        Assert.True(Printed("[gallery] open"));
    }

    [Fact]
    public void InvitationMarkerCarriesItsContentWhileSeen()
    {
        Enter("invitation");
        TargetMapperGalaxy mapper = Find<TargetMapperGalaxy>();
        GameObject cam = UnityEngine.Camera.main.gameObject;
        Assert.False(Obj("Galaxy").activeSelf);
        Run("see invitation", "wait 1");
        // While seen, the mapper is re-parented under the invitation target so its content follows
        // the marker.
        Assert.Same(Obj("invitation").transform, mapper.transform.parent);
        Assert.True(Obj("Galaxy").activeSelf && Obj("Phone").GetComponent<Renderer>().enabled);
        // The mapper's post-processing profile and camera animator are put onto the main camera;
        // losing the marker clears the profile again.
        Assert.Same(mapper.postProcessingProfile, cam.GetComponent<PostProcessingBehaviour>().profile);
        Assert.True(cam.GetComponent<PostProcessingBehaviour>().enabled);
        Assert.Same(mapper.cameraAnimator, cam.GetComponent<Animator>().runtimeAnimatorController);
        // The video plays from the first invitation video path held by ContentDownloader.
        Assert.Equal(ContentDownloader.InvitationVideo0Path, mapper.videoPlayer.url);
        Assert.True(Printed("[video] playing " + ContentDownloader.InvitationVideo0Path));
        Assert.Equal(Vector3.one * 1.2f, Obj("Phone").transform.localScale);
        Obj("Logo").GetComponent<AlphaChanger>().SetAlpha(0.3f);
        Host.Step();
        // AlphaChanger's value reaches the renderer's material colour after one frame.
        Assert.Equal(0.3f, Obj("Logo").GetComponent<Renderer>().material.color.a);
        Run("lose invitation");
        Assert.False(Obj("Galaxy").activeSelf || Obj("Phone").GetComponent<Renderer>().enabled);
        Assert.Null(cam.GetComponent<PostProcessingBehaviour>().profile);
        // Losing the marker hides the content and stops the video as well.
        Assert.False(mapper.videoPlayer.isPlaying);
    }

    [Fact]
    public void LanyardSecondMarkerTakesTheSecondPoseAndTheColourPicker()
    {
        Enter("lanyard");
        LanyardTargetMapper mapper = Find<LanyardTargetMapper>();
        Run("see lanyard", "wait 0.5");
        Assert.Same(Obj("lanyard").transform, mapper.transform.parent);
        // The first lanyard marker holds the mapper at its origin with the guide and lanyard scene
        // shown and the colour picker hidden.
        Assert.Equal(Vector3.zero, mapper.transform.localPosition);
        Assert.True(Obj("Guide").activeSelf && !Obj("ColorPicker").activeSelf && mapper.lanyardScene.activeSelf);
        Assert.Equal("screen_ani", mapper.displayOn.CurrentState);
        Run("lose lanyard", "see lanyard2");
        Assert.Same(Obj("lanyard2").transform, mapper.transform.parent);
        // Moving to lanyard2 re-parents the mapper there at attachPosition2 and swaps the guide
        // for the colour picker.
        Assert.Equal(mapper.attachPosition2, mapper.transform.localPosition);
        Assert.True(!Obj("Guide").activeSelf && Obj("ColorPicker").activeSelf);
        // The selected colour toggle is scaled to 0.8 and the others to 0.7: midnight_black starts
        // selected, and after choosing index 2 the third button takes 0.8.
        Assert.Equal(0.8f, Obj("midnight_black").GetComponent<LandyardUIColorButton>().toggle.transform.localScale.x);
        Run("tap LandyardUIControl.ChangeModelColor 2", "wait 1");
        // The phone's animator state then names the chosen colour.
        Assert.Equal("lilac_purple", Obj("S9_phone").GetComponent<Animator>().CurrentState);
        Assert.Equal(new[] { 0.7f, 0.7f, 0.8f }, mapper.uiControl.colorButtonPivot.GetComponentsInChildren<LandyardUIColorButton>().Select(b => b.toggle.transform.localScale.x));
        Assert.Contains(Logged, l => l.EndsWith("item_name=" + UnpackFirebaseAnalytics.ITEM_NAME_AR_S9));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UnveilShowPlaysTheVideoWithTheTorchFlickerThenLeaves(bool startMarker)
    {
        // A 300 ms blink interval gives several torch flickers within the short show.
        PlayerPrefs.SetInt("led-blink-interval", 300);
        Enter("unveil");
        Run("see unveil_ready", "wait 0.2");
        // unveil_ready triggers OnReady alone; the show itself waits for unveil_start or a
        // timeout.
        Assert.True(Printed("OnReady") && !Printed("OnStart"));
        Assert.NotNull(UnityEngine.Camera.main.GetComponent<PostProcessingBehaviour>().profile);
        Run("lose unveil_ready");
        if (startMarker) Run("see unveil_start");
        else Host.Wait(6.5f);
        // With the start marker the show has begun already; without it, it has not begun after 6.5
        // seconds but must begin within the next second, so the fallback lands between 6.5 and 7.5
        // seconds.
        Assert.Equal(!startMarker, !Printed("OnStart"));
        Assert.True(Until(() => Printed("OnStart"), 1));
        Assert.True(ARManager.unveilShow);
        // The target-mode overlay stays hidden during the show.
        Assert.False(Obj("PortraitTargetMode").activeSelf);
        Assert.True(Until(() => Printed("End Show"), 3));
        Assert.True(Printed("[video] playing " + ContentDownloader.UnveilVideo0Path));
        Assert.True(Obj("Sky").GetComponent<Renderer>().enabled);
        Assert.Contains("SetFlashTorchMode(True)", Camera.Calls);
        // The torch was switched on during the show and is off again when it ends.
        Assert.False(Camera.Torch);
        Assert.Contains(Logged, l => l.EndsWith("item_name=ar-unveil"));
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp", 3));
        Assert.False(ARManager.unveilShow);
        // The show returns to rsvp within three seconds and clears unveilShow, and OnReady fired
        // only once over the whole run.
        Assert.Equal(1, Output.Count(l => l == "OnReady"));
    }

    [Fact]
    public void UnveilShowWhoseVideoIsMissingStillEndsAndLeaves()
    {
        Enter("unveil");
        // The video path points at a file under Data; the show must still finish and return to
        // rsvp within five seconds.
        ContentDownloader.UnveilVideo0Path = Path.Combine(Data, "unveil-0.mp4");
        Run("see unveil_start");
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "rsvp", 5));
        Assert.False(ARManager.unveilShow);
    }

    [Theory]
    [InlineData(true, 1000, 2)]
    [InlineData(true, 0, 0)]
    [InlineData(false, 1000, 0)]
    public void TorchFlickersOnceEveryBlinkIntervalDuringTheUnveilPhase(bool unveil, int interval, int flashes)
    {
        PlayerPrefs.SetInt("led-blink-interval", interval);
        ContentDownloader.isUnveil = unveil;
        UnveilARManager manager = GenericSingletonClass<UnveilARManager>.Instance;
        // Flashing reads its interval from the server parameters, so ApplyServerParameterSetting
        // must run before StartCameraFlashing.
        manager.ApplyServerParameterSetting();
        manager.StartCameraFlashing();
        // Calls are cleared after the start so only flashes from the waits below are counted.
        Camera.Calls.Clear();
        Host.Wait(0.9f, 0.1f);
        Assert.DoesNotContain("SetFlashTorchMode(True)", Camera.Calls);
        Host.Wait(1.6f, 0.1f);
        // With 1000 ms nothing fires in the first 0.9 seconds and two on/off pairs have fired by
        // 2.5 seconds; a zero interval or a non-unveil phase gives none.
        Assert.Equal(flashes, Camera.Calls.Count(c => c == "SetFlashTorchMode(True)"));
        Assert.Equal(flashes, Camera.Calls.Count(c => c == "SetFlashTorchMode(False)"));
        manager.StopCameraFlashing();
        Host.Wait(2.5f, 0.1f);
        Assert.False(Camera.Torch);
        // After stopping, the torch stays off and no on call follows the flashes * 2 recorded
        // before.
        Assert.DoesNotContain("SetFlashTorchMode(True)", Camera.Calls.Skip(flashes * 2));
    }

    [Theory]
    [InlineData(0, true, "Deinit() Init(CAMERA_BACK) Start()", false)]
    [InlineData(1, true, "", true)]
    [InlineData(0, false, "", false)]
    public void RetryButtonResetsTheCameraOrForcesTheShowByScanMode(int scanMode, bool unveilPhase, string calls, bool started)
    {
        PlayerPrefs.SetInt("camera-refresh-interval", 5000);
        PlayerPrefs.SetFloat("camera-exposure-level-end", 1.5f);
        PlayerPrefs.SetInt("led-blink-interval", 2000);
        PlayerPrefs.SetInt("scan-mode", scanMode);
        Enter("unveil");
        UnveilARManager manager = GenericSingletonClass<UnveilARManager>.Instance;
        // Millisecond prefs are read back as seconds, so 5000 becomes 5 and 2000 becomes 2, while
        // the exposure end level stays 1.5.
        Assert.Equal(new[] { 5f, 1.5f, 2f }, new[] { manager.camera_refresh_interval, manager.camera_exposure_level_end, manager.led_blink_interval });
        ContentDownloader.isNorlenorUnveil = unveilPhase;
        Camera.Calls.Clear();
        Run("tap ARManager.OnRefreshARCamera", "wait 0.5");
        // Torch calls are filtered out: scan mode 0 in the unveil phase deinitialises,
        // reinitialises the back camera and restarts, scan mode 1 starts the show instead, and
        // outside the unveil phase nothing is called.
        Assert.Equal(calls, string.Join(" ", Camera.Calls.Where(c => !c.StartsWith("SetFlashTorchMode"))));
        Assert.Equal(started, Printed("OnStart"));
        Assert.Equal(started, ARManager.unveilShow);
    }
}
