// The RSVP scenes of the build: Splash, rsvp and RSVPLoading, with the objects and fields their scripts read.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;

public static class RsvpScenes
{
    public static void Register()
    {
        Host.RegisterScene("Splash", Splash);
        Host.RegisterScene("rsvp", Rsvp);
        // RSVPLoading is a single GameObject holding only its script.
        Host.RegisterScene("RSVPLoading", () => new GameObject("RSVPLoading").AddComponent<RSVPLoading>());
    }

    static void Splash()
    {
        GameObject go = new GameObject("SplashManager");
        SplashManager splash = go.AddComponent<SplashManager>();
        splash.DebugText = new GameObject("DebugText").AddComponent<Text>();
        splash.image = new GameObject("SplashImage").AddComponent<RawImage>();
        // The splash image starts black. AuthUser lives on its own root object beside the
        // SplashManager.
        splash.image.color = Color.black;
        splash.videoClip = new VideoClip { name = "splash", length = 4 };
        new GameObject("AuthUser").AddComponent<AuthUser>();
    }

    // A UI object (with a RectTransform) named name under parent, holding a T.
    static T Ui<T>(string name, Component parent) where T : Component
    {
        GameObject go = new GameObject(name);
        // The RectTransform is added before parenting. Asking for T = RectTransform therefore
        // returns that same component. A null parent leaves the object at the root.
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A panel the scene keeps closed until its script opens it.
    static CanvasGroup Hidden(CanvasGroup g)
    {
        g.alpha = 0;
        // Alpha 0 and scale zero each hide the panel on their own, so a panel with only one of
        // them restored still cannot be seen.
        g.transform.localScale = Vector3.zero;
        return g;
    }

    static T View<T>(string name, Component container) where T : ContentView
    {
        // Every ContentView gets the same parts: mask and ring CanvasGroups, each RectTransform
        // read back from the same object as its group, and a title Text.
        T v = Ui<T>(name, container);
        v.maskgroup = Ui<CanvasGroup>("mask", v);
        v.maskrect = v.maskgroup.GetComponent<RectTransform>();
        v.ringgroup = Ui<CanvasGroup>("ring", v);
        v.ring = v.ringgroup.GetComponent<RectTransform>();
        v.title = Ui<Text>("title", v);
        return v;
    }

    static void Rsvp()
    {
        RectTransform canvas = Ui<RectTransform>("Canvas", null);
        // This one NativeShare is handed to MainView, RegisterView and LiveStreamPopup.
        NativeShare share = Ui<NativeShare>("NativeShare", canvas);
        share.debugtext = Ui<Text>("debugtext", share);
        share.shotimage = Ui<Image>("shotimage", share);
        MainView main = Ui<MainView>("MainView", canvas);
        main.nativeShare = share;
        main.container = Ui<RectTransform>("container", main);

        // The three views go under main.container in the order Register, Info, Video.
        // main.contents lists them in that same order, with reg at 0.
        RegisterView reg = View<RegisterView>("Register", main.container);
        reg.share = share;
        reg.form = Ui<CanvasGroup>("form", reg);
        reg.firstname = Ui<Text>("firstname", reg.form);
        reg.surname = Ui<Text>("surname", reg.form);
        reg.passcode = Ui<Text>("passcode", reg.form);
        reg.dimm = Ui<CanvasGroup>("dimm", reg);
        reg.dimmtext = Ui<Text>("dimmtext", reg.dimm);
        // The QR pass panel and the policy popup start hidden through Hidden.
        reg.qrcode = Hidden(Ui<CanvasGroup>("qrcode", reg));
        reg.qrimage = Ui<Image>("qrimage", reg.qrcode);
        reg.qrcomplete = Ui<Text>("qrcomplete", reg.qrcode);
        reg.policypopup = Hidden(Ui<CanvasGroup>("PolicyPopup", reg));
        reg.policypopup.gameObject.AddComponent<PolicyPopup>();
        reg.debugtext = Ui<Text>("debugtext", reg);

        InfoView info = View<InfoView>("Info", main.container);
        info.infotext = Ui<RectTransform>("infotext", info);
        info.feature_text = Ui<Text>("feature_text", info.infotext);
        info.door_text = Ui<Text>("door_text", info.infotext);
        info.clock = Ui<CanvasGroup>("clock", info);
        info.dday_day = Ui<Text>("dday_day", info.clock);
        info.dday_time = Ui<Text>("dday_time", info.clock);
        info.livestream = Ui<CanvasGroup>("livestream", info);
        info.streampopup = Hidden(Ui<CanvasGroup>("LiveStreamPopup", info));
        info.streampopup.gameObject.AddComponent<LiveStreamPopup>().share = share;
        info.debugText = Ui<Text>("debugText", info);

        VideoView video = View<VideoView>("Video", main.container);
        HorizontalScrollSnap snap = Ui<HorizontalScrollSnap>("HorizontalScrollSnap", video);
        // The snap's content object also serves as the video view's contentParent. One snap is set
        // as horizontal on both VideoView and MainView.
        video.contentParent = snap.content = Ui<RectTransform>("content", snap);
        video.horizontal = main.horizontal = snap;
        video.btnGroup = Ui<CanvasGroup>("btnGroup", video);
        VideoIndicator dots = video.videoindicator = Ui<VideoIndicator>("VideoIndicator", video);
        // The dots are built at the root, with no parent, and handed to Host.MakePrefab. The
        // indicator keeps what MakePrefab returns.
        dots.activedot = Host.MakePrefab(Ui<Image>("activedot", null).gameObject);
        dots.inactivedot = Host.MakePrefab(Ui<Image>("inactivedot", null).gameObject);
        video.debugvideoText = Ui<Text>("debugvideoText", video);
        // Every page change of the snap goes to both listeners, in the order added: the video text
        // first, then the indicator.
        snap.OnSelectionPageChangedEvent.AddListener(video.SetVideoCellText);
        snap.OnSelectionPageChangedEvent.AddListener(dots.SetIndicator);
        // The content cell template is built at the root. Its thumb gets a sprite over a 2x2
        // texture, and the whole cell goes through Host.MakePrefab to become video.contentcircle.
        ContentCircleContainer cell = Ui<ContentCircleContainer>("ContentCell", null);
        cell.circle = Ui<RectTransform>("circle", cell);
        cell.thumb = Ui<Image>("thumb", cell.circle);
        cell.thumb.sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        cell.textgroup = Ui<CanvasGroup>("textgroup", cell);
        cell.title = Ui<Text>("title", cell.textgroup);
        cell.datetime = Ui<Text>("datetime", cell.textgroup);
        video.contentcircle = Host.MakePrefab(cell.gameObject);
        main.contents = new ContentView[] { reg, info, video };

        // The update popup and the AR button hang directly on the canvas, next to MainView.
        ContentUpdatePopup popup = Ui<ContentUpdatePopup>("ContentUpdatePopup", canvas);
        popup.downloadText = Ui<Text>("downloadText", popup);
        popup.debugText = Ui<Text>("debugText", popup);
        popup.bar = Ui<Image>("bar", popup);
        ARBtn ar = Ui<ARBtn>("ARBtn", canvas);
        ar.badge = Ui<Image>("badge", ar).gameObject;
    }
}
