/*
 * Exercises screenshot sharing, saving to the gallery, the QR reader, and the download and Wi-Fi
 * test scenes. It asserts on files written under the data folder and on the Android intents and
 * broadcasts the player prints. StartRsvp starts the service and rsvp to reach NativeShare;
 * StartScreen starts any scene and, after one step, returns its first component of the given type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShareTests : PlayerTest
{
    NativeShare StartRsvp()
    {
        Serve();
        Host.Start("rsvp");
        // One second lets the rsvp scene finish loading before NativeShare is looked up.
        Host.Wait(1);
        return Find<NativeShare>();
    }

    /// <summary>
    /// The capture is written here first, and the saved gallery copy must match it byte for byte.
    /// </summary>
    static string Capture { get { return Path.Combine(Application.persistentDataPath, "screenshot.png"); } }

    T StartScreen<T>(string scene) where T : MonoBehaviour
    {
        Host.Start(scene);
        Host.Step();
        return Find<T>();
    }

    [Fact]
    public void SaveScreenshotShowsTheShotCopiesItIntoTheGalleryAndOpenGalleryShowsIt()
    {
        NativeShare share = StartRsvp();
        Run("tap NativeShare.SaveScreenshot");
        Assert.True(Until(() => Printed("[broadcast]")));
        Assert.Equal(Screen.width, share.shotimage.sprite.texture.width);
        Assert.Equal(Screen.height, share.shotimage.sprite.texture.height);
        // The saved file sits two folders below Gallery, and its name ends in a hyphen, 18 digits
        // and .png.
        Assert.Matches(@"[/\\]Gallery[/\\]\w+[/\\]\w+-\d{18}\.png$", share.LastSavePath);
        Assert.Equal(File.ReadAllBytes(Capture), File.ReadAllBytes(share.LastSavePath));
        // A media-scanner broadcast carrying the file URI of the saved path makes the gallery
        // index the new image.
        Assert.True(Printed("[broadcast] Intent { act=android.intent.action.MEDIA_SCANNER_SCAN_FILE dat=file://" + share.LastSavePath + " }"));

        Run("tap NativeShare.OpenGallery");
        // OpenGallery writes the last saved path into the debug text and prints a gallery-open
        // line for it.
        Assert.Equal(share.LastSavePath, share.debugtext.text);
        Assert.True(Printed("[gallery] open " + share.LastSavePath));
    }

    [Fact]
    public void ShareScreenshotWithTextOpensAChooserWithTheTextAndTheImage()
    {
        StartRsvp();
        // The words after the method name are passed to it as its text argument.
        Run("tap NativeShare.ShareScreenshotWithText See you at the launch!");
        Assert.True(Until(() => Printed("[start activity]")));
        string line = Output.First(l => l.StartsWith("[start activity]"));
        // A chooser wraps a SEND intent of type image/png that carries the screenshot as its
        // stream and the given text; the capture file is still written.
        Assert.StartsWith("[start activity] Intent { act=android.intent.action.CHOOSER extras={android.intent.extra.INTENT=Intent { act=android.intent.action.SEND typ=image/png", line);
        Assert.Contains("android.intent.extra.STREAM=content://media/external/images/media/screenshot.png", line);
        Assert.Contains("android.intent.extra.TEXT=See you at the launch!", line);
        Assert.True(File.Exists(Capture));
    }

    [Fact]
    public void SaveCaptureWritesTheScreenIntoTheGalleryAlbum()
    {
        StartScreen<CaptureSaver>("ARScene");
        Run("tap CaptureSaver.SaveCapture");
        Assert.True(Until(() => Printed("[broadcast]")));
        // Single asserts that the first capture left exactly one file in the album.
        string album = Path.Combine(Data, "Gallery", "Camera", "Lormevel"), saved = Directory.GetFiles(album).Single();
        Assert.True(Printed("act=android.intent.action.MEDIA_SCANNER_SCAN_FILE dat=file://" + saved + " }"));
        // LoadImage resizes the texture to the decoded image, so the starting 2×2 size does not
        // matter.
        Texture2D png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(saved)));
        Assert.Equal(Screen.width, png.width);

        // A second capture in the same second gets its own file, named without characters that storage rejects.
        Run("tap CaptureSaver.SaveCapture");
        Assert.True(Until(() => Output.Count(l => l.StartsWith("[broadcast]")) == 2));
        Assert.Equal(2, Directory.GetFiles(album).Length);
        // Both files survive, each named with 18 digits and nothing else.
        Assert.All(Directory.GetFiles(album), f => Assert.Matches(@"[/\\]\d{18}\.png$", f));
    }

    [Fact]
    public void OpenAndroidGalleryStartsTheGalleryView()
    {
        OpenGallery.OpenAndroidGallery();
        // A static call, so no scene has to be started.
        Assert.True(Printed("[start activity] Intent { act=android.intent.action.VIEW typ=image/jpeg extras={android.intent.extra.STREAM=content://media/internal/images/media} }"));
    }

    [Fact]
    public void QRreaderTestDecodesTheShippedImage()
    {
        Text txt = StartScreen<QRreaderTest>("QRreaderTest").txt;
        Assert.True(Until(() => txt.text != "", 5));
        // The shipped image decodes to the Base64 form of an email address, the same encoding the
        // app stores as encodedEmail.
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("ada.lovelace@example.com")), txt.text);
    }

    [Fact]
    public void DownloadTestChecksAndDownloadsWithItsDebugText()
    {
        Serve();
        PlayerPrefs.SetString("encodedEmail", "YWRh");
        Text text = StartScreen<DownloadTest>("DownloadTest").debugText;
        // Starting DownloadTest deletes the encoded email and sets qrimage to Y.
        Assert.False(PlayerPrefs.HasKey("encodedEmail"));
        Assert.Equal("Y", Pref("qrimage"));

        // The first tap replaces the placeholder token with one from the service; only the second
        // tap reports enable.
        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => Pref("x-unpacked-token") != "YOUR_TOKEN"));
        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => text.text == "Download Enable : enable\n"));

        Run("tap DownloadTest.DownloadAssetBundleData");
        Assert.True(Until(() => text.text.EndsWith("Download Percent : 1\n")));
        // One progress line is written per download, DownloadMaxNumber in all, and the last one
        // reaches 1.
        Assert.Equal(ContentDownloader.DownloadMaxNumber, text.text.Split('\n').Count(l => l.StartsWith("Download Percent")));
        Assert.True(Printed("Download Complete!!!"));

        Run("tap DownloadTest.CheckWIFI");
        // With no stored network joined, the check ends with False.
        Assert.EndsWith(" WIFI CONNECTED : False\n", text.text);
    }

    [Fact]
    public async System.Threading.Tasks.Task FailedDownloadsReachFullPercentButNeverComplete()
    {
        Serve();
        Text text = StartScreen<DownloadTest>("DownloadTest").debugText;
        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => Pref("x-unpacked-token") != "YOUR_TOKEN"));
        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => text.text.Contains("enable")));
        // The service stops after the check, so every download that follows fails.
        await Service.StopAsync();
        Service = null;

        Run("tap DownloadTest.DownloadAssetBundleData");
        Assert.True(Until(() => text.text.EndsWith("Download Percent : 1\n")));
        // Even failing, the downloads reach full percent; they write no error line and never print
        // completion.
        Assert.DoesNotContain("Download Enable : /", text.text);
        Assert.False(Printed("Download Complete!!!"));
    }

    [Fact]
    public void CheckWifiTellsTheStoredNetworkIsJoined()
    {
        Text text = StartScreen<DownloadTest>("DownloadTest").debugText;
        // The check is true when the device's current network matches the stored SSID.
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        Android.DeviceWifi.ConnectedSsid = "EVENT_GUEST";
        Run("tap DownloadTest.CheckWIFI");
        Assert.EndsWith(" WIFI CONNECTED : True\n", text.text);
    }

    [Fact]
    public void WifiConnectTestAppendsEachResultLine()
    {
        // Puts a network in range: the first tap joins it, and the second reports
        // already_connected. Each result is appended on its own line.
        Android.DeviceWifi.InRange["examplenet"] = "WIFI_PASSWORD_PLACEHOLDER";
        Text txt = StartScreen<WifiConnectTest>("WifiConnectTest").txt;
        Run("tap WifiConnectTest.OnConnectWifi");
        Assert.True(Until(() => txt.text != ""));
        Assert.Equal("connection_successful\n", txt.text);
        Assert.Equal("examplenet", Android.DeviceWifi.ConnectedSsid);
        Run("tap WifiConnectTest.OnConnectWifi");
        Assert.Equal("connection_successful\nalready_connected\n", txt.text);
    }
}
