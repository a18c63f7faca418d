/*
 * Checks start-up and token handling against the served API. ServiceTest records every
 * ServerAPIEventArgs raised and prints them as status:code pairs; Reply waits for a given status,
 * and Connect starts the managers and gets a token through A10. StartupTests checks how the uid
 * and device fields are derived, and that a rejected token is renewed and the same call then
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Tests that talk to the service: every reply is recorded; Replies lists them as "status:code".</summary>
public abstract class ServiceTest : PlayerTest
{
    /// <summary>
    /// A new test instance is created for each test, so this list starts empty for every test.
    /// </summary>
    protected readonly List<ServerAPIEventArgs> Args = new List<ServerAPIEventArgs>();
    /// <summary>
    /// The code comes from whichever metadata part is present; a reply with none prints as just
    /// "status:".
    /// </summary>
    protected string Replies { get { return string.Join(" ", Args.Select(e => e.Status + ":" + (e.Metadata?.meta.code ?? e.MetadataList?.meta.code ?? e.MetadataContent?.meta.code ?? e.MetadataCamera?.meta.code))); } }

    // The replies are heard again after each restart.
    protected override void Restart()
    {
        base.Restart();
        ServerAPIEvent.ServerAPIEventHandler += (s, e) => Args.Add(e);
    }

    protected ServerAPIEventArgs Reply(string status)
    {
        Assert.True(Until(() => Args.Any(a => a.Status == status)), "no " + status + " reply");
        // Last is used, so a retried call returns its newest reply.
        return Args.Last(a => a.Status == status);
    }

    /// <summary>The managers AuthUser starts, then a token for the uid through A10.</summary>
    protected void Connect(string uid = "device-1")
    {
        ClientManager.GetInstance.Init();
        ContentDownloader.GetInstance.Init();
        PlayerPrefs.SetString("x-unpacked-uid", uid);
        ClientManager.GetInstance.ServerAPI_A10(uid, "Android", "9", "Phone", "STAR_UNPK", "push");
        // Waits until the A10 reply has stored a token.
        Assert.True(Until(() => PlayerPrefs.HasKey("x-unpacked-token")));
    }
}

public class StartupTests : ServiceTest
{
    // zeroed: the advertising id of a device with ad tracking limited, shared by many devices, so no uid of this one.
    [Theory]
    [InlineData(null)]
    [InlineData("00000000-0000-0000-0000-000000000000")]
    public void SplashStartStoresDeviceFieldsUidAndServerToken(string zeroed)
    {
        Serve();
        // The zeroed id is written as the device's advertising id before the splash starts.
        if (zeroed != null) File.WriteAllText(Path.Combine(Data, "advertising-id"), zeroed);
        PlayerPrefs.SetString("model", "Kept Phone");
        Host.Start("Splash");
        Assert.True(Until(() => PlayerPrefs.HasKey("x-unpacked-token")));
        string adId = File.ReadAllText(Path.Combine(Data, "advertising-id"));
        Assert.Matches("^[0-9a-f]{64}$", Pref("x-unpacked-uid"));
        // A normal advertising id gives a uid equal to the lowercase hex SHA-256 of its ASCII
        // bytes. The zeroed id must not, although the uid is still 64 hex digits.
        Assert.Equal(zeroed == null, Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(adId))).ToLowerInvariant() == Pref("x-unpacked-uid"));
        Assert.Equal("Android", Pref("os"));
        // A model stored earlier is kept and not overwritten at start.
        Assert.Equal("Kept Phone", Pref("model"));
        Assert.Equal(SystemInfo.operatingSystem.Split().Last(), Pref("osVer"));
        Assert.Equal(File.ReadAllText(Path.Combine(Data, "push-token")), Pref("push-token"));
        Assert.Contains("a10:200", Replies);
        Assert.NotNull(Find<ClientManager>());
        Assert.NotNull(Find<ContentDownloader>());
        ClientManager.GetInstance.ServerAPI_S10();
        Assert.Equal(200, Reply("s10").Metadata.meta.code);
    }

    // A rejected reply changes nothing stored. wrong: a token the service never issued (302); expire: a token past its lifetime (301); unknown: a uid the service does not know (A20 303 -> A10).
    [Theory]
    [InlineData("S10", "wrong", "s10:302 a20:200")]
    [InlineData("S20", "expire", "s20:301 a20:200")]
    [InlineData("CAMERA", "wrong", "camera:302 a20:200")]
    [InlineData("ASSETBUNDLE", "expire", "assetbundle:301 a20:200")]
    [InlineData("TIMETABLE", "unknown", "timetable:302 a20:303 a10:200")]
    public void RejectedTokenIsRenewed(string api, string provoke, string expected)
    {
        // A lifetime of 1 second plus the 1.1-second sleep below makes the token expire.
        Event["token-lifetime-seconds"] = provoke == "expire" ? 1 : 86400;
        Serve();
        ClientManager.GetInstance.Init();
        ContentDownloader.GetInstance.Init();
        PlayerPrefs.SetString("x-unpacked-uid", "device-1");
        ClientManager.GetInstance.ServerAPI_A10("device-1", "Android", "9", "Phone", "STAR_UNPK", "push");
        Assert.True(Until(() => PlayerPrefs.HasKey("x-unpacked-token")));
        // Clears the list so Replies holds only the replies to the call below.
        Args.Clear();
        if (provoke == "expire") Thread.Sleep(1100);
        else PlayerPrefs.SetString("x-unpacked-token", "wrong");
        if (provoke == "unknown") PlayerPrefs.SetString("x-unpacked-uid", "device-2");
        string before = Pref("x-unpacked-token");
        PlayerPrefs.SetString("downloading", "kept");
        // Reflection picks the parameterless ServerAPI_ method named by the row and calls it on
        // the singleton.
        Action call = () => typeof(ClientManager).GetMethod("ServerAPI_" + api).Invoke(ClientManager.GetInstance, null);
        call();
        // Number of expected replies; for example, the timetable row expects three: 302, then
        // A20's 303, then A10's 200.
        int n = expected.Split(' ').Length;
        Assert.True(Until(() => Args.Count >= n));
        // The short wait catches any extra reply beyond the expected count.
        Host.Wait(0.5f);
        Assert.Equal(expected, Replies);
        Assert.False(Printed("[exception]"));
        // Handling a rejected reply must not touch other stored text such as downloading.
        Assert.Equal("kept", Pref("downloading"));
        Assert.NotEqual(before, Pref("x-unpacked-token"));
        // Calling again with the renewed token must end in 200.
        call();
        Assert.True(Until(() => Args.Count > n));
        Assert.EndsWith(" " + api.ToLower() + ":200", Replies);
    }

    [Fact]
    public void HyphenatedReplyKeysReachTheFieldsScriptsRead()
    {
        Serve();
        Connect();
        string got = null;
        // Reply keys with hyphens must reach the stored preferences the scripts read, and the
        // check callback must get enable.
        ContentDownloader.GetInstance.DownloadContentCheck(r => got = r);
        Reply("assetbundle");
        Assert.Equal("enable", got);
        Assert.Equal("AR content update failed", Pref("download-error-title"));
        Assert.Equal("Your AR contents has arrived", Pref("update-available-title"));
        Assert.Equal("Downloading AR content...", Pref("downloading"));
    }
}
