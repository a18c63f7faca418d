/*
 * Drives an augmented-reality scene on top of Vuforia. It keeps Vuforia off until ARLoader
 * finishes loading, fades in the guides, and once Vuforia reports it has started, activates the
 * marker data sets and maps the targets. After that, each frame it swaps the UI between portrait
 * and landscape canvases and shows the target hint objects only while no guide is open and no
 * trackable is found. Screen capture flashes the screen, hides both canvases, saves the shot
 * through ScreenshotManager, and shows it as a thumbnail; the saved path persists in PlayerPrefs
 * so the thumbnail reloads on start and after the app resumes.
 */
using System;
using System.IO;
using Vuforia;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ARManager : MonoBehaviour
{
    public Camera ArCamera;

    public Canvas portraitCanvas;
    public Canvas landscapeCanvas;

    public GameObject[] ArTargetModes;
    public GameObject[] Guides;

    public Transform horizonUIRot;
	public Image[] thumbNails;

    public Image flashImage;

    public string exitSceneName = "rsvp";

    public static bool bLandscape = false;
    public GameObject[] retryButton;

    private DeviceOrientation captureOrient = DeviceOrientation.Portrait;
    TrackableBehaviour[] allTarget;
    Texture2D thumbImage;

    /// <summary>
    /// Set in Awake, so the most recently awakened ARManager is the one the static accessor
    /// returns.
    /// </summary>
    private static ARManager instance;
    public static ARManager Instance { get { return instance; } }

    void Awake()
    {
        instance = this;
    }

    void Start ()
    {
        bLandscape = false;

        portraitCanvas.gameObject.SetActive(true);
        landscapeCanvas.gameObject.SetActive(false);

        SetEnableGuide(true);
        DisableThumbNails();

        // Vuforia stays disabled until waitLoadingComplete sees ARLoader.bIsLoading turn false.
        VuforiaBehaviour.Instance.enabled = false;

        VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);

        StartCoroutine(waitLoadingComplete());

        VuforiaRuntimeUtilities.DisableSleepMode();
        RetryButtonActivateCheck();
    }

    /// <summary>
    /// Shared by OnApplicationFocus and OnApplicationPause: whichever resume callback runs first
    /// clears it and reloads the thumbnail, so the reload happens once per pause.
    /// </summary>
    bool bPaused;

    /// <summary>
    /// Set by the Vuforia started callback; Update uses it to run MakeMarkerAndMapping exactly
    /// once, guarded by activatedmarker.
    /// </summary>
    bool startVuforia;
    bool activatedmarker = false;
    private IEnumerator waitLoadingComplete()
    {
        while (ARLoader.bIsLoading == true) yield return null;

        VuforiaBehaviour.Instance.enabled = true;

        StartCoroutine(ShowGuideTransition());
    }

    private void OnVuforiaStarted()
    {
        startVuforia = true;
    }

    private void MakeMarkerAndMapping()
    {
        List<FileContent> markerList = GenericSingletonClass<ARContentManager>.Instance.GetMarkerList();
        
        foreach (FileContent item in markerList)
        {
            GenericSingletonClass<ARContentManager>.Instance.ActivateMarkerDataSet(item.filepath);
        }
        
        // OnMappingComplete runs when mapping finishes; until then allTarget stays null and Update
        // treats it as no target found.
        GenericSingletonClass<ARContentManager>.Instance.MappingTarget(ArCamera, OnMappingComplete);
    }

    public static bool unveilShow = false;

    private void OnMappingComplete()
    {
        Debug.Log("Mapping Complete " + GenericSingletonClass<ARContentManager>.Instance.mappingCount);
        allTarget = FindObjectsOfType<TrackableBehaviour>();
    }

    private void RetryButtonActivateCheck()
    {
        foreach (GameObject retry in retryButton)
        {
            retry.SetActive(false);
        }
    }

    /// <summary>
    /// Needs Guides to hold at least two objects, each with a CanvasGroup. Alpha follows elapsed
    /// time, so at about 60 fps it rises by roughly 0.017 per frame and passes 1 after about one
    /// second.
    /// </summary>
    private IEnumerator ShowGuideTransition()
    {
        float blindTime = 0;

        CanvasGroup[] cg = new CanvasGroup[]
        {
            Guides[0].GetComponent<CanvasGroup>(),
            Guides[1].GetComponent<CanvasGroup>()
        };

        while (blindTime < 1)
        {
            blindTime += Time.deltaTime;
            for (int i = 0; i < 2; i++)
            {
                cg[i].alpha = blindTime;
            }

            yield return null;
        }
    }
    
    /// <summary>
    /// FaceUp, FaceDown and Unknown orientations match neither branch, so the last chosen layout
    /// stays in place.
    /// </summary>
    private void CheckOrientation()
    {
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft ||
            Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                // LandscapeLeft flips the landscape UI root and thumbNails[1] by 180 degrees, so
                // thumbNails needs at least two entries.
                horizonUIRot.localRotation = Quaternion.AngleAxis(180, Vector3.forward);
				thumbNails[1].transform.localRotation = Quaternion.AngleAxis(180, Vector3.forward);
            }
            else
            {
                horizonUIRot.localRotation = Quaternion.identity;
				thumbNails[1].transform.localRotation = Quaternion.identity;
			}

            portraitCanvas.gameObject.SetActive(false);
            landscapeCanvas.gameObject.SetActive(true);

            bLandscape = true;
        }
        else if (Input.deviceOrientation == DeviceOrientation.Portrait ||
                 Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            horizonUIRot.localRotation = Quaternion.identity;

            portraitCanvas.gameObject.SetActive(true);
            landscapeCanvas.gameObject.SetActive(false);

            bLandscape = false;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnExitAR();
        }

        // Data sets can only be activated after Vuforia has started; activatedmarker makes sure
        // this runs once.
        if (startVuforia == true && activatedmarker == false)
        {
            MakeMarkerAndMapping();
            activatedmarker = true;
        }

        // Until the markers are set up, orientation handling and target-hint logic are skipped.
        if (activatedmarker == false)
            return;

        CheckOrientation();

        // The hints show only when no guide is active and no trackable is detected, tracked or
        // extended tracked. An open guide or any found target hides them.
        bool isGuideActive = false;

        foreach (GameObject guide in Guides)
        {
            if (guide.activeInHierarchy)
            {
                isGuideActive = true;

                EnableARTarget(false);

                break;
            }
        }

        if (isGuideActive == false)
        {
            bool isExistTarget = false;

            if (allTarget != null)
            {
                foreach (TrackableBehaviour target in allTarget)
                {
                    if (target.CurrentStatus == TrackableBehaviour.Status.DETECTED ||
                        target.CurrentStatus == TrackableBehaviour.Status.TRACKED ||
                        target.CurrentStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
                    {
                        isExistTarget = true;

                        EnableARTarget(false);

                        break;
                    }
                }
            }

            if (isExistTarget == false)
            {
                EnableARTarget(true);
            }
        }
    }

    /// <summary>
    /// While unveilShow is true, the hint objects are forced off, whatever the caller asks for.
    /// </summary>
    public void EnableARTarget(bool active)
    {
        if (unveilShow == true)
            active = false;

        foreach(GameObject gb in ArTargetModes)   gb.SetActive(active);
    }

    public void SetEnableGuide(bool flag)
    {
        foreach (GameObject gb in Guides) gb.SetActive(flag);
    }

    private void SetEnableMarker(bool activeAR)
    {
    }

    public void OnRefreshARCamera()
    {
        GenericSingletonClass<UnveilARManager>.Instance.OnRetryButton();
    }

    /// <summary>
    /// Turns off the torch and flashing, releases the AR contents, unregisters the started
    /// callback, and restores the sleep mode that Start disabled.
    /// </summary>
    private void OnDestroy()
    {
        CameraDevice.Instance.SetFlashTorchMode(false);
        GenericSingletonClass<UnveilARManager>.Instance.StopCameraFlashing();
        GenericSingletonClass<ARContentManager>.Instance.ReleaseContents(false);
        VuforiaARController.Instance.UnregisterVuforiaStartedCallback(OnVuforiaStarted);

		VuforiaRuntimeUtilities.ResetSleepMode ();
    }

    /// <summary>
    /// Each subscription here has a matching unsubscription in OnDisable, so a disabled or
    /// destroyed manager stops receiving screenshot events.
    /// </summary>
    void OnEnable()
    {
        ScreenshotManager.OnScreenshotTaken += ScreenshotTaken;
        ScreenshotManager.OnScreenshotSaved += ScreenshotSaved;

        GenericSingletonClass<UnveilARManager>.Instance.StopCameraFlashing();
    }
    void OnDisable()
    {
        ScreenshotManager.OnScreenshotTaken -= ScreenshotTaken;
        ScreenshotManager.OnScreenshotSaved -= ScreenshotSaved;
    }

    /// <summary>
    /// Both canvases are re-enabled here because flashCapture hides them so that the UI is left out
    /// of the capture.
    /// </summary>
    void ScreenshotTaken(Texture2D image)
    {
        Debug.Log("ScreenshotTaken");

		foreach(Image thumbNail in thumbNails)
		{
			// Each thumbnail gets its own sprite over the full captured texture, with a centred
			// pivot.
			thumbNail.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
			thumbNail.color = Color.white;
			thumbNail.transform.parent.gameObject.SetActive(true);
		}

        landscapeCanvas.enabled = true;
        portraitCanvas.enabled = true;
    }

    void ScreenshotSaved(String path)
    {
        Debug.Log("\nScreenshot finished saving to " + path);
        // The stored path is what DisableThumbNails and ThumbImageLoad read back on start and on
        // resume.
        PlayerPrefs.SetString("last_thumb_image", path);
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus only marks the pause; the thumbnail refresh waits for focus to return.
        if (hasFocus == false)
        {
            bPaused = true;
            return;
        }

        if (bPaused == true)
        {
            bPaused = false;

            DisableThumbNails();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause == true)
        {
            bPaused = true;
        }
        else
        {
            if (bPaused == true )
            {
                bPaused = false;

                DisableThumbNails();
            }
                
        }        
    }

    /// <summary>
    /// Shows the last saved thumbnail if its file still exists; if there is no stored path, or the
    /// file is gone, it hides the thumbnail parents.
    /// </summary>
    private void DisableThumbNails()
    {
        if (PlayerPrefs.HasKey("last_thumb_image") == true)
        {
            string thumburl = PlayerPrefs.GetString("last_thumb_image");
            FileInfo file = new FileInfo(thumburl);

            if (file.Exists == false)
            {
                DisableThumbNailsActive();
            }
            else
            {
                StartCoroutine(ThumbImageLoad());
            }
        }
        else
        {
            DisableThumbNailsActive();
        }
    }

    private void DisableThumbNailsActive()
    {
        foreach (Image thumbNail in thumbNails)
        {
            thumbNail.transform.parent.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Waits until the end of the frame, then checks the file again, since it may have been removed
	/// since DisableThumbNails looked.
	/// </summary>
	private IEnumerator ThumbImageLoad()
	{
        yield return new WaitForEndOfFrame();

        string thumburl = PlayerPrefs.GetString("last_thumb_image");

        FileInfo file = new FileInfo(thumburl);

        if (file.Exists == true)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(thumburl);

            // The 2×2 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            Texture2D loadedImage = new Texture2D(2, 2);
            loadedImage.LoadImage(bytes);

            foreach(Image thumbNail in thumbNails)
            {
                // The sprites of the previous load are released, and its texture after the loop.
                if (thumbNail.sprite && thumbNail.sprite.texture == thumbImage) Destroy(thumbNail.sprite);
                thumbNail.sprite = Sprite.Create(loadedImage, new Rect(0, 0, loadedImage.width, loadedImage.height), new Vector2(0.5f, 0.5f));
                thumbNail.color = Color.white;
                thumbNail.transform.parent.gameObject.SetActive(true);
            }
            // The old texture is destroyed only after every sprite has been rebuilt on the new
            // one.
            if (thumbImage) Destroy(thumbImage);
            thumbImage = loadedImage;
        }
    }

    public void DoScreenCapture()
    {
        // Records the orientation at the moment the capture is requested.
        captureOrient = Input.deviceOrientation;

        StartCoroutine(flashCapture());
    }

    private IEnumerator flashCapture()
    {
        // The canvases stay hidden until ScreenshotTaken turns them back on.
        landscapeCanvas.enabled = false;
        portraitCanvas.enabled = false;

        float blindTime = 0;

        blindTime += Time.deltaTime;

        Color flashColor = Color.white;
        flashColor.a = 0;

        while(blindTime < 0.3f)
        {
            blindTime += Time.deltaTime;
            // Alpha ramps from 0 towards 0.5 over 0.3 seconds, for example 0.15 s gives 0.15 / 0.3
            // × 0.5 = 0.25.
            flashColor.a = blindTime / 0.3f * 0.5f;
            flashImage.color = flashColor;

            yield return null;
        }

        flashColor.a = 0;
        flashImage.color = flashColor;

        // One extra frame passes with the flash cleared, so the white overlay does not appear in
        // the saved image.
        yield return null;


        ScreenshotManager.SaveScreenshot("MyScreenshot", "Unpacked2018", "png", default(Rect));
    }

    public void OnExitAR()
    {
        Debug.Log("LoadScene " + exitSceneName);
		SceneManager.LoadScene(exitSceneName);
    }

    /// <summary>
    /// Each known AREvent maps to one analytics item id and name under the AR category; any other
    /// value logs nothing.
    /// </summary>
    public void SendArEvent(AREvent arevent)
    {
        switch ( arevent)
        {
            case AREvent.AR_QUAVILOR:
			UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_AR,
					UnpackFirebaseAnalytics.ITEM_ID_AR_1_1,
                    UnpackFirebaseAnalytics.ITEM_NAME_AR_QUAVILOR);
                break;
            case AREvent.AR_GALAXY:
			UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_AR,
								UnpackFirebaseAnalytics.ITEM_ID_AR_1_2,
                                UnpackFirebaseAnalytics.ITEM_NAME_AR_GALAXY);
                break;
            case AREvent.AR_WIFI:
			UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_AR,
							UnpackFirebaseAnalytics.ITEM_ID_AR_2_1,
                            UnpackFirebaseAnalytics.ITEM_NAME_AR_WIFI);
                break;
            case AREvent.AR_UNVEIL:
			UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_AR,
									UnpackFirebaseAnalytics.ITEM_ID_AR_2_2,
                                    UnpackFirebaseAnalytics.ITEM_NAME_AR_UNVEIL);
                break;
            case AREvent.AR_S9:
			UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_AR,
						UnpackFirebaseAnalytics.ITEM_ID_AR_2_3,
                        UnpackFirebaseAnalytics.ITEM_NAME_AR_S9);
                break;
        }       
    }


    public void GoGallery()
    {
        ScreenshotManager.OpenGallery();
    }
}
