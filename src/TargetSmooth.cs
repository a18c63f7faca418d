/*
 * Smooths the pose of a Vuforia-tracked object. It registers with the TrackableBehaviour on the
 * same object and, while tracking is reported, blends each frame's pose with the previous smoothed
 * pose in LateUpdate. Found seeds the smoothed pose with the current one so blending starts
 * without a jump. Lost only stops the blending.
 */
using UnityEngine;
using Vuforia;

public class TargetSmooth : MonoBehaviour, ITrackableEventHandler {


    Quaternion smoothedRotation;
    Vector3 smoothedPosition;
    public float smoothRate = 0.5f;

    protected TrackableBehaviour mTrackableBehaviour;

    bool bTracked = false;

    public void OnTrackablesUpdated()
    {


    }

    private void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            // Without a TrackableBehaviour on this object no events arrive and smoothing never
            // starts.
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }

    void LateUpdate () {
        if (bTracked)
        {
            // Interpolates from the new pose toward the old smoothed one, so smoothRate weights
            // the previous pose: 0 follows tracking exactly, 1 freezes the pose, and 0.5 moves
            // halfway each frame.
            smoothedRotation = Quaternion.Slerp(this.transform.rotation, smoothedRotation, smoothRate);
            smoothedPosition = Vector3.Lerp(this.transform.position, smoothedPosition, smoothRate);
            this.transform.rotation = smoothedRotation;
            this.transform.position = smoothedPosition;
        }
	}

    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED all count as found; both remaining branches end
        // smoothing.
        if (newStatus == TrackableBehaviour.Status.DETECTED
            || newStatus == TrackableBehaviour.Status.TRACKED
            || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            OnTrackingFound();
        }
        else if (previousStatus == TrackableBehaviour.Status.TRACKED &&
                 newStatus == TrackableBehaviour.Status.NO_POSE)
        {
            OnTrackingLost();
        }
        else
        {
            // For combo of previousStatus=UNKNOWN + newStatus=UNKNOWN|NOT_FOUND
            // Vuforia is starting, but tracking has not been lost or found yet
            // Call OnTrackingLost() to hide the augmentations
            OnTrackingLost();
        }
    }


    protected virtual void OnTrackingLost()
    {
        // Unity's overloaded comparison makes this false once the component is destroyed, so late
        // callbacks do nothing.
        if (this != null) {
            bTracked = false;
        }
    }

    protected virtual void OnTrackingFound()
    {
        if (this != null)
        {
            // Seeding with the current pose makes the first blended frame equal the tracked pose.
            smoothedRotation = this.transform.rotation;
            smoothedPosition = this.transform.position;
            bTracked = true;
        }
    }

}
