// The RSVP scenes of the build: Splash, rsvp and RSVPLoading, with the objects and fields their scripts read.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class RsvpScenes
{
    public static void Register()
    {
        Host.RegisterScene("Splash", Splash);
        Host.RegisterScene("RSVPLoading", () => new GameObject("RSVPLoading").AddComponent<RSVPLoading>());
    }

    static void Splash()
    {
        GameObject go = new GameObject("SplashManager");
        SplashManager splash = go.AddComponent<SplashManager>();
        splash.DebugText = new GameObject("DebugText").AddComponent<Text>();
        splash.image = new GameObject("SplashImage").AddComponent<RawImage>();
        splash.image.color = Color.black;
        splash.videoClip = new VideoClip { name = "splash", length = 4 };
        new GameObject("AuthUser").AddComponent<AuthUser>();
    }
}
