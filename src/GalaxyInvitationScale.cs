/*
 * Each frame, this turns the object to match a landscape or portrait device orientation. Once the
 * galaxy animation has played past a set fraction, it gives a target transform a scale chosen by
 * that orientation.
 */
using UnityEngine;

public class GalaxyInvitationScale : MonoBehaviour {

    public Vector3 horzonScale;
    public Vector3 verticalScale;
    public Transform scaleTarget;
    public Animator galaxyAnimator;
    public float scaleTrigNorTime = 0.835f;

	private void Update()
	{
        // FaceUp, FaceDown and Unknown match neither branch, so the rotation keeps its last value
        // but the frame counts as not horizontal and the vertical scale is used.
        bool bHorizontal = false;
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                this.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.forward);
            }
            else {
                this.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
            }
            bHorizontal = true;
        }
        else if (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
            this.transform.localRotation = Quaternion.identity;
            bHorizontal = false;
        }

        if (galaxyAnimator)
        {
            // normalizedTime counts loops, so on a looping state it keeps rising past 1. With the
            // default 0.835, the scale switches once 83.5% of the first play has passed.
            if (galaxyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > scaleTrigNorTime)
            {
                if (bHorizontal)
                {
                    scaleTarget.localScale = horzonScale;
                }
                else
                {
                    scaleTarget.localScale = verticalScale;
                }
            }
            else {
                // Before that point the target is held at unit scale.
                scaleTarget.localScale = Vector3.one;
            }
        }
	}
}
