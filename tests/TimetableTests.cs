using System;
using UnityEngine;
using Xunit;

public class TimetableTests : PlayerTest
{
    static string At(int minutes) { return DateTime.UtcNow.AddMinutes(minutes).ToString("yyyy-MM-ddTHH:mm:ssK"); }

    void Schedule(int wifi, int unveil, int lanyard, int end)
    {
        PlayerPrefs.SetString("wifiTime", At(wifi));
        PlayerPrefs.SetString("unveilTime", At(unveil));
        PlayerPrefs.SetString("lanyardTime", At(lanyard));
        PlayerPrefs.SetString("endTime", At(end));
        Host.Wait(0.3f);
    }

    [Fact]
    public void PhaseFlagsFollowTheStoredTimetable()
    {
        PlayerPrefs.SetString("qrimage", "Y");
        PlayerPrefs.SetString("encodedEmail", "YWRh");
        PlayerPrefs.SetString("dday_time", "2018-02-25 21:00:00");
        PlayerPrefs.SetString("dday_timezone", "Europe/Madrid");
        Schedule(30, 60, 90, 120);
        ContentDownloader.GetInstance.Init();
        Host.Wait(0.3f);
        Assert.True(ContentDownloader.isInvitation);
        Assert.False(ContentDownloader.isWifi || ContentDownloader.isUnveil || ContentDownloader.isLanyard);

        Schedule(-60, -10, 30, 120);
        Assert.True(ContentDownloader.isUnveil && ContentDownloader.isNorlenorUnveil);
        Assert.False(ContentDownloader.isInvitation || ContentDownloader.isWifi || ContentDownloader.isLanyard);

        Schedule(-90, -60, -10, 120);
        Assert.True(ContentDownloader.isLanyard);
        Assert.False(ContentDownloader.isUnveil || ContentDownloader.isAutoStartEnd);
    }

    [Fact]
    public void WithoutAPassOnlyInvitationAndLanyardSwitch()
    {
        PlayerPrefs.SetString("lanyardNoCheckTime", At(30));
        ContentDownloader.GetInstance.Init();
        Host.Wait(0.3f);
        Assert.True(ContentDownloader.isInvitation && !ContentDownloader.isLanyard);

        PlayerPrefs.SetString("lanyardNoCheckTime", At(-5));
        Host.Wait(0.3f);
        Assert.True(ContentDownloader.isLanyard && !ContentDownloader.isInvitation);
    }
}
