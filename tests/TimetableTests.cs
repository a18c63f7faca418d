/*
 * Checks the phase flags ContentDownloader sets from the served timetable and from a stored
 * lanyard time. At formats a UTC time the given number of minutes from now as an ISO string with
 * its zone.
 */
using System;
using UnityEngine;
using Xunit;

public class TimetableTests : PlayerTest
{
    static string At(int minutes) { return DateTime.UtcNow.AddMinutes(minutes).ToString("yyyy-MM-ddTHH:mm:ssK"); }

    // A guest with a saved pass starts the app again while the service's event is that many minutes ahead (timetable: Wi-Fi 60 before, unveil at the start, lanyard 60 after).
    [Theory]
    [InlineData(90, "invitation")]
    [InlineData(30, "wifi unveil")]
    [InlineData(-10, "unveil norlenor")]
    [InlineData(-70, "lanyard")]
    public void PhaseFlagsFollowTheServedTimetable(int ddayInMinutes, string flags)
    {
        Event["dday"]["date"] = ddayInMinutes;
        PlayerPrefs.SetString("qrimage", "Y");
        PlayerPrefs.SetString("encodedEmail", "YWRh");
        Serve();
        Host.Start("Splash");
        Assert.True(Until(() => PlayerPrefs.HasKey("x-unpacked-token")));
        // The first start only fetches a token; the restarted second start reads the timetable,
        // which is why the test waits for endTime.
        Restart();
        Host.Start("Splash");
        Assert.True(Until(() => PlayerPrefs.HasKey("endTime")));
        Host.Wait(0.3f);
        // Flags are joined in a fixed order and trimmed, so at 10 minutes after the start the
        // result is "unveil norlenor".
        string set = (ContentDownloader.isInvitation ? " invitation" : "") + (ContentDownloader.isWifi ? " wifi" : "") + (ContentDownloader.isUnveil ? " unveil" : "")
            + (ContentDownloader.isNorlenorUnveil ? " norlenor" : "") + (ContentDownloader.isLanyard ? " lanyard" : "");
        Assert.Equal(flags, set.Trim());
    }

    [Fact]
    public void WithoutAPassOnlyInvitationAndLanyardSwitch()
    {
        // Without a pass, a lanyard time 30 minutes ahead sets only invitation.
        PlayerPrefs.SetString("lanyardNoCheckTime", At(30));
        ContentDownloader.GetInstance.Init();
        Host.Wait(0.3f);
        Assert.True(ContentDownloader.isInvitation && !ContentDownloader.isLanyard);

        // A time 5 minutes past switches to lanyard within 0.3 seconds without a second Init, so
        // the time is checked repeatedly.
        PlayerPrefs.SetString("lanyardNoCheckTime", At(-5));
        Host.Wait(0.3f);
        Assert.True(ContentDownloader.isLanyard && !ContentDownloader.isInvitation);
    }
}
