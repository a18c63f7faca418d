using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShareTests : PlayerTest
{
    const string Store = "[open url] market://details?id=";

    NativeShare StartRsvp()
    {
        Serve();
        Host.Start("rsvp");
        Host.Wait(1);
        return Find<NativeShare>();
    }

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
        Assert.Matches(@"[/\\]Gallery[/\\]\w+[/\\]\w+-\d{18}\.png$", share.LastSavePath);
        Assert.Equal(File.ReadAllBytes(Capture), File.ReadAllBytes(share.LastSavePath));
        Assert.True(Printed("[broadcast] Intent { act=android.intent.action.MEDIA_SCANNER_SCAN_FILE dat=file://" + share.LastSavePath + " }"));

        Run("tap NativeShare.OpenGallery");
        Assert.Equal(share.LastSavePath, share.debugtext.text);
        Assert.True(Printed("[gallery] open " + share.LastSavePath));
    }

    [Fact]
    public void SavingTwiceKeepsBothShotsUnderTheirOwnNames()
    {
        NativeShare share = StartRsvp();
        Run("tap NativeShare.SaveScreenshot");
        Assert.True(Until(() => share.LastSavePath != ""));
        string first = share.LastSavePath;
        Run("tap NativeShare.SaveScreenshot");
        Assert.True(Until(() => share.LastSavePath != first));
        Host.Wait(0.2f);
        Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(first)).Length);
        Assert.True(File.Exists(share.LastSavePath));
    }

    [Fact]
    public void ShareScreenshotWithTextOpensAChooserWithTheTextAndTheImage()
    {
        StartRsvp();
        Run("tap NativeShare.ShareScreenshotWithText See you at the launch!");
        Assert.True(Until(() => Printed("[start activity]")));
        string line = Output.First(l => l.StartsWith("[start activity]"));
        Assert.StartsWith("[start activity] Intent { act=android.intent.action.CHOOSER extras={android.intent.extra.INTENT=Intent { act=android.intent.action.SEND typ=image/png", line);
        Assert.Contains("android.intent.extra.STREAM=file://" + Capture, line);
        Assert.Contains("android.intent.extra.TEXT=See you at the launch!", line);
        Assert.True(File.Exists(Capture));
    }

    [Fact]
    public void ErrorAlertClosesWithOkAloneAndGoAppStoreOpensTheStore()
    {
        NativeShare share = StartRsvp();
        share.ShowErrorAlert("Request Failed", "Incorret name, please insert your name correctly.");
        Android.android.app.AlertDialog dialog = Android.android.app.AlertDialog.Current;
        Assert.Equal("Request Failed / Incorret name, please insert your name correctly. / [OK]", dialog.ToString());
        Assert.False(Android.android.app.AlertDialog.Press("CANCEL"));
        Run("dialog OK");
        Assert.Null(Android.android.app.AlertDialog.Current);
        Assert.False(Printed("[open url]") || Host.QuitRequested);

        Run("tap NativeShare.GoAppStore");
        Assert.True(Printed(Store));
    }

    [Theory]
    [InlineData("OK", Store)]
    [InlineData("CANCEL", "[quit]")]
    public void UpdateAlertOkOpensTheStoreAndCancelQuits(string button, string result)
    {
        StartRsvp().ShowUpdateAlert("", "There is a newer version available for download.");
        Run("dialog " + button);
        Assert.True(Printed(result));
        Assert.Equal(button == "CANCEL", Host.QuitRequested);
        Assert.Equal(button == "OK", Printed(Store));
    }

    [Fact]
    public void SaveCaptureWritesTheScreenIntoTheGalleryAlbum()
    {
        StartScreen<CaptureSaver>("ARScene");
        Run("tap CaptureSaver.SaveCapture");
        Assert.True(Until(() => Printed("[broadcast]")));
        string saved = Directory.GetFiles(Path.Combine(Data, "Gallery", "Camera", "Lormevel")).Single();
        Assert.True(Printed("act=android.intent.action.MEDIA_SCANNER_SCAN_FILE dat=file://" + saved + " }"));
        Texture2D png = new Texture2D(2, 2);
        Assert.True(png.LoadImage(File.ReadAllBytes(saved)));
        Assert.Equal(Screen.width, png.width);
    }

    [Fact]
    public void OpenAndroidGalleryStartsTheGalleryView()
    {
        OpenGallery.OpenAndroidGallery();
        Assert.True(Printed("[start activity] Intent { act=android.intent.action.VIEW typ=image/jpeg extras={android.intent.extra.STREAM=content://media/internal/images/media} }"));
    }

    [Fact]
    public void QRreaderTestDecodesTheShippedImage()
    {
        Text txt = StartScreen<QRreaderTest>("QRreaderTest").txt;
        Assert.True(Until(() => txt.text != "", 5));
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("ada.lovelace@example.com")), txt.text);
    }

    [Fact]
    public void DownloadTestChecksAndDownloadsWithItsDebugText()
    {
        Serve();
        PlayerPrefs.SetString("encodedEmail", "YWRh");
        Text text = StartScreen<DownloadTest>("DownloadTest").debugText;
        Assert.False(PlayerPrefs.HasKey("encodedEmail"));
        Assert.Equal("Y", Pref("qrimage"));

        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => Pref("x-unpacked-token") != "YOUR_TOKEN"));
        Run("tap DownloadTest.GetAssetBundleData");
        Assert.True(Until(() => text.text == "Download Enable : enable\n"));

        Run("tap DownloadTest.DownloadAssetBundleData");
        Assert.True(Until(() => text.text.EndsWith("Download Percent : 1\n")));
        Assert.Equal(ContentDownloader.DownloadMaxNumber, text.text.Split('\n').Count(l => l.StartsWith("Download Percent")));
        Assert.True(Printed("Download Complete!!!"));

        Run("tap DownloadTest.CheckWIFI");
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
        await Service.StopAsync();
        Service = null;

        Run("tap DownloadTest.DownloadAssetBundleData");
        Assert.True(Until(() => text.text.EndsWith("Download Percent : 1\n")));
        Assert.DoesNotContain("Download Enable : /", text.text);
        Assert.False(Printed("Download Complete!!!"));
    }

    [Theory]
    [InlineData("EVENT_GUEST", "True")]
    [InlineData("OTHER_NET", "False")]
    public void CheckWifiTellsWhetherTheStoredNetworkIsJoined(string joined, string shown)
    {
        Text text = StartScreen<DownloadTest>("DownloadTest").debugText;
        PlayerPrefs.SetString("wifi-ssid", "EVENT_GUEST");
        Android.DeviceWifi.ConnectedSsid = joined;
        Run("tap DownloadTest.CheckWIFI");
        Assert.EndsWith(" WIFI CONNECTED : " + shown + "\n", text.text);
    }

    [Fact]
    public void TestWifiConnectAppendsThePluginReturn()
    {
        Text text = StartScreen<TestWifiConnect>("TestWifiConnect").debugText;
        Run("tap TestWifiConnect.ConnectWifi");
        Assert.Equal("\n-1", text.text);
    }

    [Fact]
    public void WifiConnectTestAppendsEachResultLine()
    {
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
