/*
 * Singleton that holds camera and flash settings for the unveil content and drives the device
 * torch. When flickering is on, Update waits flickInterval seconds, turns the torch on, keeps it
 * on for flickTime seconds, then turns it off and starts over. ApplyServerParameterSetting loads
 * the settings from PlayerPrefs, converting millisecond integers to seconds. OnRetryButton reads
 * the scan mode and either restarts the camera or sends ForceStart to the object named
 * unveiltarget. The torch is also switched off when flickering is stopped, when the manager is
 * destroyed, and in the next unveil frame after bActivateFlicker is cleared.
 */
using UnityEngine;
using Vuforia;

public class UnveilARManager : GenericSingletonClass<UnveilARManager> {

    //unveilsetting
    public bool bActivateFlicker;
    public float camera_refresh_interval;
    public float camera_focus_interval;
    public float camera_exposure_level_start;

    public float flickInterval = 3f;
    public float flickTime = 0.01f;
    public float camera_exposure_level_end = 1f;
    public float camera_exposure_interval = 1f;
    public float led_blink_interval = 5f;
    public float unveil_show_duration = 28f;

    public bool use_camera_trigger;
    float flicktime = 0f;
    bool FlashOn = false;

    string unveilTargetName = "unveiltarget";

    void Start () {
        // Keeps the device screen from sleeping while the AR camera runs.
        VuforiaRuntimeUtilities.DisableSleepMode();

        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }

    public void ApplyServerParameterSetting() {
        // Millisecond integers become seconds, so a stored 1500 gives 1.5.
        camera_refresh_interval = PlayerPrefs.GetInt("camera-refresh-interval", 0) / 1000f;
        camera_focus_interval = PlayerPrefs.GetInt("camera-focus-interval", 0) / 1000f;
        camera_exposure_level_start = PlayerPrefs.GetFloat("camera-exposure-level-start", 0f);
        // No default is given, so a missing key reads as 0.
        camera_exposure_level_end = PlayerPrefs.GetFloat("camera-exposure-level-end");
        camera_exposure_interval = PlayerPrefs.GetInt("camera-exposure-interval", 0) / 1000f;

        // Defaults to 3000 ms, that is 3 s, when unset; a stored 0 makes StartCameraFlashing do
        // nothing.
        led_blink_interval = PlayerPrefs.GetInt("led-blink-interval", 3000) / 1000f;
        unveil_show_duration = PlayerPrefs.GetInt("unveil-duration", 0) / 1000f;
    }

    public void OnFocusChange(int v)
    {
        // v is cast directly to FocusMode, so callers must pass that enum's numeric values.
        CameraDevice.Instance.SetFocusMode((CameraDevice.FocusMode)v);
    }

    public void OnRetryButton() {

        int scanMode = PlayerPrefs.GetInt("scan-mode", 0);
        // Any positive scan-mode selects the camera trigger; 0, negative or missing selects a
        // camera reset.
        if (scanMode > 0)
        {
            use_camera_trigger = true;
        }
        else
        {
            use_camera_trigger = false;
        }

        // Nothing happens unless isNorlenorUnveil is set.
        if(ContentDownloader.isNorlenorUnveil)
        {
            if (!use_camera_trigger)
            {
                ResetCamera();
            }
            else {
                SendForceStart();
            }
        }

        
    }

    public void SendForceStart()
    {
        if (ContentDownloader.isNorlenorUnveil)
        {
            GameObject unveilTarget = GameObject.Find(unveilTargetName);

            if (unveilTarget != null)
            {

                Debug.Log("Send Force"); 
                // DontRequireReceiver means no error is raised if nothing on the target handles
                // ForceStart.
                unveilTarget.SendMessage("ForceStart", null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void ResetCamera()
    {
        // The camera is shut down, initialised on the back camera and started, in that order.
        CameraDevice.Instance.Deinit();
        CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_BACK);
        CameraDevice.Instance.Start();
    }

    public void SelectVideoMode()
    {
        CameraDevice.Instance.SelectVideoMode(CameraDevice.CameraDeviceMode.MODE_OPTIMIZE_QUALITY);
    }

    public void StartCameraFlashing() {
        if (led_blink_interval > 0)
        {
            // A zero or negative interval leaves flashing off.
            SetActivationFlick(true, led_blink_interval, flickTime);
        }
    }

    public void StopCameraFlashing()
    {
        SetActivationFlick(false, led_blink_interval, flickTime);
    }

    public void SetActivationFlick(bool activate, float interval, float _flicktime)
    {
        if (!activate)
        {
            // Only stopping switches the torch off here; starting leaves it to Update.
            CameraDevice.Instance.SetFlashTorchMode(false);
        }

        bActivateFlicker = activate;
        flickInterval = interval;
        flickTime = _flicktime;
    }



    // Update is called once per frame
    void Update()
    {
        // Nothing below runs, including turning the torch off, unless ContentDownloader.isUnveil
        // is true.
        if (!ContentDownloader.isUnveil)
        {
            return;
        }

        if (bActivateFlicker)
        {
            flicktime += Time.deltaTime;

            // With flickInterval 5 and flickTime 0.01, the torch turns on in the first frame after
            // 5 s. It turns off in the first later frame past 5.01 s, so each pulse lasts at least
            // one frame before the count restarts at 0.
            if (flicktime > flickInterval)
            {
                if (!FlashOn)
                {
                    FlashOn = true;
                    CameraDevice.Instance.SetFlashTorchMode(true);
                }
                else if (flicktime > flickInterval + flickTime)
                {
                    CameraDevice.Instance.SetFlashTorchMode(false);
                    flicktime = 0;
                    FlashOn = false;
                }
            }
        }
        else {
            // Turns off a torch left on when flickering was stopped mid-pulse.
            if (FlashOn)
            {
                CameraDevice.Instance.SetFlashTorchMode(false);
                FlashOn = false;
            }
        }
    }

    void OnDestroy() {

        bActivateFlicker = false;
        FlashOn = false;
        flicktime = 0f;
        // Resets the flicker state and forces the torch off when the manager goes away.
        CameraDevice.Instance.SetFlashTorchMode(false);
    }
}
