/*
 * Debug helper for the AR camera. Each frame it writes this camera's rotation, position and field
 * of view into a UI Text. Once Vuforia has started, it sets the white balance field, collects
 * every camera field name plus the focus mode value, and draws that text on screen with OnGUI.
 * ActivateDatasets turns every data set of the object tracker on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class UnveilARCamera : MonoBehaviour
{
    public Text info;
    private string debugstr = string.Empty;
    // Use this for initialization
    void Start()
    {
        // Camera fields are read only from the started callback, after Vuforia has started the
        // camera.
        VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);


    }

    private void Update()
    {
        info.text = "Rot" + transform.rotation + "\n Pos" + transform.position;
        // Requires a Camera component on the same object.
        info.text += "\nFOV" + this.GetComponent<Camera>().fieldOfView;
    }

    public void SetArMode()
    {
    }

    public void SetArTrackingMode()
    {
    }

    public void ActivateDatasets(bool enableDataset)
    {
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        // Each data set the tracker returns is switched, whether it was active or not.
        IEnumerable<DataSet> activeDatasets = objectTracker.GetDataSets();

        foreach (DataSet dataSet in activeDatasets)
        {
            if (enableDataset)
                objectTracker.ActivateDataSet(dataSet);
            else
                objectTracker.DeactivateDataSet(dataSet);
        }
    }

    private void OnVuforiaStarted()
    {

        SetFocusMode();
    }

    void SetFocusMode() {
        /* List all the valid flags and current values */
        debugstr = "Camera\n";
        Debug.Log("Autofocus");
        CameraDevice.Instance.SetField("whitebalance", "shade");

        string value = string.Empty;

        IEnumerable<CameraDevice.CameraField> cameraFields = CameraDevice.Instance.GetCameraFields();

        /* enumerate (camera device platform dependent) all available fields */
        foreach (CameraDevice.CameraField cameraField in cameraFields)
        {
            // Field keys and types depend on the device camera platform.
            Debug.Log("key; " + cameraField.Key + ", type :" + cameraField.Type);

            debugstr += cameraField.Key + "\n";
        }

        string outVal = string.Empty;

        // GetField returns false when the device has no focus-mode field, and then nothing is
        // appended.
        if (CameraDevice.Instance.GetField("focus-mode", out outVal))
        {
            debugstr += outVal;

        }
    }

    void OnGUI()
    {

        GUILayout.BeginVertical();
        // The size tag makes the label text 35 pixels, for readability on device screens.
        GUILayout.Label("<size=35>" + debugstr + "</size>");
        GUILayout.EndVertical();
    }
}
