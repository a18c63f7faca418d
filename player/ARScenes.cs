// The AR scenes of the build: ARLoading, ARScene and the bundle scenes, with the objects and fields their scripts read.
using MK.Glow;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuforia;

public static class ARScenes
{
    /// <summary>
    /// Each name is paired with a function that builds that scene's objects in code. ARLoading's
    /// function is inline: it creates only the loader and points its loadIndicator at a new
    /// root-level Image.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("ARLoading", () => New<ARLoader>("ARLoader").loadIndicator = New<Image>("LoadIndicator"));
        Host.RegisterScene("ARScene", ARScene);
        Host.RegisterScene("invitation", Invitation);
        Host.RegisterScene("unveil", Unveil);
        Host.RegisterScene("lanyard", Lanyard);
    }

    /// <summary>
    /// Creates a GameObject named name, optionally under parent with its local transform kept
    /// (worldPositionStays false), and sets its active flag. It returns the T already on the object
    /// or else adds one. Every GameObject has a Transform, so New&lt;Transform&gt; returns that
    /// Transform rather than adding a second. A null parent fails the if, and the object stays at
    /// the root.
    /// </summary>
    internal static T New<T>(string name, Component parent = null, bool active = true) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Gives a field a non-null sprite: a new 2x2 texture with its full rect and a centre pivot.
    /// </summary>
    static Sprite Blank() { return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); }

    /// <summary>
    /// Index 0 of every ARManager array is the portrait set and index 1 the landscape set. This is
    /// why each array is sized 2 before the loop fills them.
    /// </summary>
    static void ARScene()
    {
        // Camera.main looks for the MainCamera tag. Unveil reads Camera.main instead of making its
        // own camera, so it depends on this camera existing.
        Camera camera = New<Camera>("ARCamera");
        camera.tag = "MainCamera";
        camera.gameObject.AddComponent<PostProcessingBehaviour>().enabled = false;
        camera.gameObject.AddComponent<Animator>().enabled = false;
        camera.gameObject.AddComponent<MKGlowFree>();
        camera.gameObject.AddComponent<VuforiaBehaviour>();
        New<UnveilARManager>("UnveilARManager");
        New<CaptureSaver>("CaptureSaver").captureCamera = camera;

        ARManager ar = New<ARManager>("ARManager");
        ar.ArCamera = camera;
        ar.Guides = new GameObject[2];
        ar.ArTargetModes = new GameObject[2];
        ar.thumbNails = new Image[2];
        ar.retryButton = new GameObject[2];
        // Pass 0 builds the portrait set and pass 1 the landscape set. The prefix k names every
        // object in a set, for example PortraitCanvas and LandscapeRetryButton.
        for (int i = 0; i < 2; i++)
        {
            string k = i == 0 ? "Portrait" : "Landscape";
            Canvas canvas = New<Canvas>(k + "Canvas");
            if (i == 0) ar.portraitCanvas = canvas; else ar.landscapeCanvas = canvas;
            // Portrait controls hang directly on the canvas. Landscape controls go under a
            // HorizonUI transform, and this expression also stores that transform in
            // ar.horizonUIRot during the landscape pass.
            Transform root = i == 0 ? canvas.transform : ar.horizonUIRot = New<Transform>("HorizonUI", canvas);
            ar.ArTargetModes[i] = New<Image>(k + "TargetMode", root).gameObject;
            // The stored Image is a child named Thumbnail of a bare GalleryButton transform, so
            // the thumbnail slot holds the inner object, not the button.
            ar.thumbNails[i] = New<Image>("Thumbnail", New<Transform>(k + "GalleryButton", root));
            ar.retryButton[i] = New<Image>(k + "RetryButton", root).gameObject;
            New<ARCloseBtn>(k + "CloseButton", root).scenename = "rsvp";
            New<Image>(k + "CaptureButton", root);
            ARNorlenorPopup popup = New<ARNorlenorPopup>(k + "Guide", root);
            // The guide is active but invisible, because its CanvasGroup starts at alpha 0.
            popup.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            popup.isLandscape = i == 1;
            popup.norlenorImages = new GameObject[4];
            // One image per guide kind, always in the order Default, Wifi, Unveil, Lanyard. So
            // norlenorImages[2] is always the UnveilImage object of that guide.
            for (int j = 0; j < 4; j++) popup.norlenorImages[j] = New<Image>(new[] { "Default", "Wifi", "Unveil", "Lanyard" }[j] + "Image", popup).gameObject;
            popup.title = New<Text>("Title", popup);
            popup.subtitle = New<Text>("Subtitle", popup);
            popup.osguide = New<Text>("OsGuide", popup);
            popup.androidcorch = Blank();
            ar.Guides[i] = popup.gameObject;
        }
        ar.flashImage = New<Image>("Flash");
        // The flash overlay starts as white at alpha 0, which makes it fully transparent.
        ar.flashImage.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Shared setup for a bundle's TargetMapper. It appends the target names after any already
    /// listed and sets the event. It also gives the mapper a new empty profile and controller named
    /// after its object: InvitationTarget gives InvitationTargetProfile and InvitationTargetCamera.
    /// </summary>
    static void Mapper(TargetMapper m, AREvent e, params string[] targets)
    {
        m.targetNames.AddRange(targets);
        m.arEvent = e;
        m.postProcessingProfile = new PostProcessingProfile { name = m.name + "Profile" };
        m.cameraAnimator = new RuntimeAnimatorController { name = m.name + "Camera" };
    }

    /// <summary>
    /// A GameObject with a Renderer and a new material named like the object. Passing active false
    /// makes it inactive, as LanyardScene is below.
    /// </summary>
    static Renderer Model(string name, Component parent, bool active = true)
    {
        Renderer r = New<Renderer>(name, parent, active);
        r.material = new Material { name = name };
        return r;
    }

    static void Invitation()
    {
        TargetMapperGalaxy m = New<TargetMapperGalaxy>("InvitationTarget");
        Mapper(m, AREvent.AR_GALAXY, "invitation");
        m.childActivate = true;
        GalaxyInvitationScale galaxy = New<GalaxyInvitationScale>("Galaxy", m);
        galaxy.galaxyAnimator = galaxy.gameObject.AddComponent<Animator>();
        galaxy.galaxyAnimator.DefaultState = "galaxy_intro";
        // Phone is the galaxy's scaleTarget. Its two uniform scales are set just below: 1.4 for
        // horzonScale and 1.2 for verticalScale.
        galaxy.scaleTarget = Model("Phone", galaxy).transform;
        galaxy.horzonScale = Vector3.one * 1.4f;
        galaxy.verticalScale = Vector3.one * 1.2f;
        Model("Logo", galaxy).gameObject.AddComponent<AlphaChanger>().alpha = 0.8f;
        // The VideoPlayer sits on the Video model's object, and the same player is handed to
        // VideoPlayerControl, so both refer to one player.
        m.videoPlayer = Model("Video", m).gameObject.AddComponent<VideoPlayer>();
        m.videoPlayer.isLooping = true;
        New<VideoPlayerControl>("VideoControl", m).videoPlayer = m.videoPlayer;
        UIOrientator ui = New<UIOrientator>("InfoCanvas", m);
        ui.gameObject.AddComponent<Canvas>();
        ui.PivotPotrit = New<Text>("InfoPortrait", ui).transform;
        // Only the landscape text starts inactive. The chained assignment gives both texts the
        // same string.
        ui.PivotLandscape = New<Text>("InfoLandscape", ui, false).transform;
        ui.PivotPotrit.GetComponent<Text>().text = ui.PivotLandscape.GetComponent<Text>().text = "See you at the launch";
    }

    static void Unveil()
    {
        // If no MainCamera exists, camera is null and the first camera.transform read below
        // throws.
        Camera camera = Camera.main;
        UnveilTargetMapper m = New<UnveilTargetMapper>("unveiltarget");
        Mapper(m, AREvent.AR_UNVEIL, "unveil_ready", "unveil_start");
        UnveilWorldCenter center = New<UnveilWorldCenter>("WorldCenter", m);
        center.arcamera = camera;
        m.worldCenter = center.transform;
        m.SkyObject = Model("Sky", center).gameObject;
        m.SkyObject.GetComponent<Renderer>().enabled = false;
        // The Sky object follows the camera through SyncTransform, but its rotation is not synced,
        // and its renderer starts off.
        SyncTransform sync = m.SkyObject.AddComponent<SyncTransform>();
        sync.target = camera.transform;
        sync.syncRotation = false;
        Renderer dandelion = Model("Dandelion", center);
        // The Dandelion sits 10 units along the world centre's z axis and points a TargetDirection
        // at the camera.
        dandelion.transform.localPosition = new Vector3(0, 0, 10);
        dandelion.gameObject.AddComponent<TargetDirection>().target = camera.transform;
        // The debug camera and its Info text are created with the camera disabled.
        Camera debug = New<Camera>("UnveilDebug");
        debug.enabled = false;
        debug.gameObject.AddComponent<UnveilARCamera>().info = New<Text>("Info", debug);
        debug.gameObject.AddComponent<Transinfo>();
    }

    static void Lanyard()
    {
        LanyardTargetMapper m = New<LanyardTargetMapper>("LanyardTarget");
        Mapper(m, AREvent.AR_S9, "lanyard", "lanyard2");
        // lanyard2 ends up in two lists: targetNames, where Mapper adds it with lanyard, and
        // tagetNames2, whose attach position and rotation are set next.
        m.tagetNames2.Add("lanyard2");
        m.attachPosition2 = new Vector3(0, 0.5f, 0);
        m.attachRotation2 = new Vector3(90, 0, 0);
        m.lanyardScene = Model("LanyardScene", m, false).gameObject;
        GameObject phone = Model("S9_phone", m).gameObject;
        phone.AddComponent<Animator>();
        AnimationBlender blender = phone.AddComponent<AnimationBlender>();
        // These three names serve as animation names and, in the loop below, as the colour button
        // names, so the array needs at least three entries.
        blender.colorAnimations = new[] { "midnight_black", "coral_blue", "lilac_purple" };
        m.displayOn = Model("Screen", phone.transform).gameObject.AddComponent<Animator>();
        Canvas canvas = New<Canvas>("LanyardUI", m);
        m.GuideObject = New<AutoDisappear>("Guide", canvas, false).gameObject;
        New<Text>("GuideText", m.GuideObject.transform).text = "Scan the back of your badge";
        m.ChangeColorObject = New<Transform>("ColorPicker", canvas, false).gameObject;
        // One LandyardUIControl is kept in both control and m.uiControl. It sits on ColorPicker,
        // which starts inactive.
        LandyardUIControl control = m.uiControl = m.ChangeColorObject.AddComponent<LandyardUIControl>();
        control.s9Model = phone;
        control.colorButtonPivot = New<RectTransform>("ColorButtons", control);
        // Each new button is appended as child i of ColorButtons, so GetChild(i) finds the button
        // just made. This holds only while ColorButtons has no other children.
        for (int i = 0; i < 3; i++)
            New<LandyardUIColorButton>(blender.colorAnimations[i], control.colorButtonPivot).toggle = New<Image>("Toggle", control.colorButtonPivot.GetChild(i)).gameObject;
        control.guidePivotPotrit = New<RectTransform>("GuidePortrait", control);
        control.guidePivotLandscape = New<RectTransform>("GuideLandscape", control);
    }
}
