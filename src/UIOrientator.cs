/*
 * Polls the device orientation every frame and shows one of two UI pivots, turned by a configured
 * Euler angle. Both portrait orientations share the portrait pivot and its rotation, while each
 * landscape side uses the landscape pivot with its own rotation.
 */
using UnityEngine;

public class UIOrientator : MonoBehaviour {
  
    public Transform PivotPotrit;
    public Transform PivotLandscape;
    public Vector3 portraitRot;
    public Vector3 landScapeRight;
    /// <summary>
    /// This is half a turn about Z for landscape left, while landScapeRight starts at zero unless
    /// it is set.
    /// </summary>
    public Vector3 landScapeLeft = new Vector3(0, 0, 180);
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        CheckOrientation();
	}

    void CheckOrientation()
    {
        // Face up, face down and unknown orientations match no case, so the pivots keep their last
        // state.
        switch (Input.deviceOrientation)
        {

            case DeviceOrientation.Portrait:
                PivotPotrit.gameObject.SetActive(true);
                PivotPotrit.rotation = Quaternion.Euler(portraitRot);
                PivotLandscape.gameObject.SetActive(false);
                break;

            case DeviceOrientation.PortraitUpsideDown:
                PivotPotrit.gameObject.SetActive(true);
                PivotPotrit.rotation = Quaternion.Euler(portraitRot);
                PivotLandscape.gameObject.SetActive(false);
                break;
            case DeviceOrientation.LandscapeLeft:
                PivotPotrit.gameObject.SetActive(false);
                PivotLandscape.gameObject.SetActive(true);
                PivotLandscape.rotation = Quaternion.Euler(landScapeLeft);
                break;

            case DeviceOrientation.LandscapeRight:
                PivotPotrit.gameObject.SetActive(false);
                PivotLandscape.gameObject.SetActive(true);
                PivotLandscape.rotation = Quaternion.Euler(landScapeRight);
                break;
        }
	
	}
}
