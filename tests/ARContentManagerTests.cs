/*
 * Runs ARContentManager through its three paths: downloading from the served files, loading
 * bundles from local paths, and joining markers to target mappers. Tests either start a scene and
 * drive it with host commands such as tap, wait and see, or call the manager directly. Afterwards
 * they check the files under persistentDataPath, the PlayerPrefs version keys, the progress
 * reports and the objects that were created. Online and Download are meant to be used together:
 * Online sets up credentials and the server URI, and Download then performs one run and waits for
 * it to end. The shared progress list is cleared at the start of every run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;
using Xunit;

public class ARContentManagerTests : ServiceTest
{
    readonly List<string> progress = new List<string>();
    /// <summary>
    /// Read on every use rather than cached, so each test sees whatever instance the singleton
    /// holds at that moment.
    /// </summary>
    static ARContentManager Manager { get { return GenericSingletonClass<ARContentManager>.Instance; } }
    string Folder(string kind) { return Path.Combine(Application.persistentDataPath, kind); }

    // The manager of a device with a token, pointed at the service's file base URL.
    ARContentManager Online(string token = null)
    {
        Serve();
        Connect();
        Manager.UNPACKED_UID = Pref("x-unpacked-uid");
        // A null token falls back to the stored pref, so only an explicit value such as "wrong"
        // makes the requests carry a different token.
        Manager.UNPACKED_TOKEN = token ?? Pref("x-unpacked-token");
        Manager.SetServerUri(ClientManager.SERVER_HOST + "/files/");
        return Manager;
    }

    // One StartDownload run: "done" or the error it reported; progress as "name progress".
    string Download()
    {
        string end = null;
        progress.Clear();
        // Progress is formatted with "0.##": 0.5 prints as "0.5", 1 as "1" and 1/3 as "0.33",
        // which is the form the expected lists below compare against.
        Assert.True(Manager.StartDownload(m => end = "done", e => end = e, (n, p) => progress.Add(n + " " + p.ToString("0.##"))));
        // Fails the test if neither the success nor the error callback has run before Until gives
        // up.
        Assert.True(Until(() => end != null, 10));
        return end;
    }

    [Fact]
    public void ContentLoaderScreenDownloadsMapsAndClearsTheRegisteredFiles()
    {
        string served = Path.Combine(ContentCopy(), "invitation", "video", "invitation.mp4");
        // Hiding the served video makes the first run fail, and moving it back lets the second tap
        // on the same screen succeed, so a failed run must leave the loader ready to retry.
        File.Move(served, served + ".off");
        Serve(Path.Combine(Data, "content"));
        Connect();
        Host.Start("ARContentLoader");
        Run("wait 0.2", "tap ARContentLoader.StartDownload");
        Text status = GameObject.Find("DownloadStatus").GetComponent<Text>();
        Assert.True(Until(() => status.text.StartsWith("Download Failed"), 10));
        File.Move(served + ".off", served);
        Run("tap ARContentLoader.StartDownload");
        // The wait also ends on a failure, so a failed retry is reported by the StartsWith check
        // below instead of timing out.
        Assert.True(Until(() => GameObject.Find("invitation")?.GetComponent<TargetEventHandler>() || status.text.StartsWith("Download Failed"), 10));
        Assert.StartsWith("Download Complete", status.text);
        Assert.Equal(1, Find<Slider>().value);
        string marker = Path.Combine(Folder("Marker"), "invitation-marker.xml"), video = Path.Combine(Folder("Videos"), "invitation.mp4");
        Assert.Equal(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "content/invitation/marker/invitation-marker.xml")), File.ReadAllText(marker));
        Assert.True(File.Exists(video));
        // The -1 default tells a missing key apart from the version 0 that was stored for the
        // video under its file name.
        Assert.Equal(0, PlayerPrefs.GetInt("invitation.mp4", -1));
        Assert.NotNull(Manager.GetActivateObject("invitation"));
        Run("see invitation");
        Assert.True(Printed("TrackingFoundinvitation"));

        Run("tap ARContentLoader.ClearCache");
        Assert.False(File.Exists(marker) || File.Exists(video));
        Assert.False(PlayerPrefs.HasKey("invitation") || PlayerPrefs.HasKey("invitation-marker.xml") || PlayerPrefs.HasKey("invitation.mp4"));
    }

    [Theory]
    [InlineData(false, "HTTP/1.1 404 Not Found")]
    [InlineData(true, "HTTP/1.1 401 Unauthorized")]
    public void AFailedFileStopsTheRunWithItsError(bool wrongToken, string error)
    {
        Online(wrongToken ? "wrong" : null);
        Manager.Add_AssetBundle("wifi", "", 3);
        Manager.Add_MarkerSet("missing-marker.xml", "", 3);
        // Order matters. With the right token the bundle downloads and its version 3 is kept, then
        // the missing marker fails with 404 and the video is never fetched. With the wrong token
        // the first file already fails with 401, so no version is stored at all.
        Manager.Add_VideoFile("invitation.mp4", "", 3);
        Assert.Equal(error, Download());
        Assert.Equal(wrongToken ? -1 : 3, PlayerPrefs.GetInt("wifi", -1));
        Assert.False(PlayerPrefs.HasKey("missing-marker.xml") || PlayerPrefs.HasKey("invitation.mp4"));
        Assert.False(File.Exists(Path.Combine(Folder("Videos"), "invitation.mp4")));
        // A failed run must never report the "finish" step.
        Assert.DoesNotContain(progress, p => p.StartsWith("finish"));
    }

    [Fact]
    public void ASecondStartWhileOneRunsIsRefused()
    {
        Online();
        Manager.Add_VideoFile("invitation.mp4", "");
        Assert.True(Manager.StartDownload(m => { }, e => { }, (n, p) => { }));
        Assert.True(Manager.IsDownLoading);
        // The second start is refused while the first is still running. The final Download shows
        // that a new run is accepted once the first has ended.
        Assert.False(Manager.StartDownload(m => { }, e => { }, (n, p) => { }));
        Assert.True(Until(() => !Manager.IsDownLoading, 10));
        Assert.Equal("done", Download());
    }

    [Fact]
    public void CachedMarkersAndVideosAreSkippedUntilTheVersionChangesOrTheFileIsGone()
    {
        Online();
        Manager.Add_MarkerSet("wifi-marker.xml", "", 1);
        Manager.Add_VideoFile("invitation.mp4", "", 1);
        Assert.Equal("done", Download());
        string marker = Path.Combine(Folder("Marker"), "wifi-marker.xml"), video = Path.Combine(Folder("Videos"), "invitation.mp4");
        string shipped = File.ReadAllText(marker);
        File.WriteAllText(marker, "old");
        File.WriteAllText(video, "old");

        Assert.Equal("done", Download());
        // Both files are cached at version 1, so the run only counts them: 1 of 2 gives 0.5 and 2
        // of 2 gives 1. The "old" contents survive because nothing was fetched.
        Assert.Equal(new[] { "start download 0", "wifi-marker.xml 0.5", "invitation.mp4 1", "finish 1" }, progress);
        Assert.Equal("old", File.ReadAllText(marker));

        File.Delete(video);
        Manager.ClearList();
        // Raising the marker's version from 1 to 2 forces a refetch. The video keeps version 1 but
        // is fetched again because its file was deleted.
        Manager.Add_MarkerSet("wifi-marker.xml", "", 2);
        Manager.Add_VideoFile("invitation.mp4", "", 1);
        Assert.Equal("done", Download());
        Assert.Equal(shipped, File.ReadAllText(marker));
        Assert.NotEqual("old", File.ReadAllText(video));
        Assert.Equal(2, PlayerPrefs.GetInt("wifi-marker.xml"));
    }

    [Fact]
    public void BundleAssetsAreInstantiatedOnce()
    {
        // Beside its layout prefab the bundle holds a texture, which is no object to instantiate.
        File.AppendAllText(Path.Combine(ContentCopy(), "invitation", "android", "invitation"), "Assets/Textures/Cover.png\n");
        Serve(Path.Combine(Data, "content"));
        Connect();
        Host.Start("ARContentLoader");
        Text status = GameObject.Find("DownloadStatus").GetComponent<Text>();
        for (int run = 0; run < 2; run++)
        {
            Run("wait 0.2", "tap ARContentLoader.StartDownload");
            // The status lists the instantiated layout after "Download Complete", and it must read
            // the same on both runs.
            Assert.True(Until(() => status.text == "Download Complete\nInvitationLayout", 10));
        }
        Transform parent = Find<ARContentLoader>().transform;
        // After two runs the loader still has a single child, so the second run reused the
        // instance and the texture produced no object.
        Assert.Equal(new[] { "InvitationLayout" }, parent.Cast<Transform>().Select(t => t.name));
        Assert.Same(parent.GetChild(0).gameObject, Manager.GetActivateObject("invitation").Single());
    }

    [Fact]
    public void LocalBundlesLoadThenReportCompletion()
    {
        // No Serve or Connect is called here, so this run loads only from the local
        // streaming-assets path.
        Manager.Add_AssetBundle("wifi", Application.streamingAssetsPath + "/wifi/android/wifi");
        string end = null;
        Assert.True(Manager.StartLoadFile(m => end = "done", e => end = e, (n, p) => { }));
        Assert.True(Until(() => end != null, 5));
        Assert.Equal("done", end);
        Assert.NotNull(Manager.GetBundleList().Single().assetBundle);
        Assert.False(Manager.IsDownLoading);
    }

    [Fact]
    public void MappingJoinsEachMarkerOfThePhaseToTheMappersThatListIt()
    {
        Enter("wifi");
        System.Func<string, TargetMapper[]> receivers = n => GameObject.Find(n).GetComponent<TargetEventHandler>().eventReceivers.ToArray();
        Assert.Equal(new TargetMapper[] { Find<WifiTargetMapper>() }, receivers("wifi"));
        Assert.Equal(new TargetMapper[] { Find<UnveilTargetMapper>() }, receivers("unveil_start"));
        Assert.Equal(3, Manager.mappingCount);
        Run("see unveil_ready");
        Assert.True(Printed("OnReady"));
        Assert.False(GameObject.Find("WifiIcon").GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void ARTestLoadsEveryShippedBundleSceneAndMapsItsMarkers()
    {
        Host.Start("ARTest");
        Assert.True(Until(() => Manager.mappingCount == 6, 5));
        Assert.Equal(Application.streamingAssetsPath + "/wifi/marker/wifi-marker.xml", ContentDownloader.WifiMarkerXmlPath);
        Assert.Equal(new[] { "invitaton", "wifi", "lanyard", "unveil" }, Manager.GetBundleList().Select(b => b.filename));
        Assert.All(Manager.GetBundleList(), b => Assert.NotNull(b.assetBundle));
        Assert.Equal(4, Manager.GetMarkerList().Count);
        Assert.True(SceneManager.GetSceneByName("ARScene").isLoaded);
        // Only ARScene stays loaded: both the launching ARTest scene and the bundle's wifi scene
        // must have been unloaded.
        Assert.False(SceneManager.GetSceneByName("ARTest").isLoaded || SceneManager.GetSceneByName("wifi").isLoaded);
        Assert.False(ARLoader.bIsLoading);

        Run("see wifi");
        Assert.Equal("Wifi_First", Find<WifiTargetMapper>().wifiAnimator.CurrentState);
        // Seeing lanyard after wifi checks that markers from more than one loaded bundle are
        // mapped at the same time.
        Run("see lanyard");
        Assert.True(Printed("TrackingFoundlanyard"));
    }
}
