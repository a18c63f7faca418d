/*
 * Shows or hides everything under this object according to the tracking status reported by the
 * TrackableBehaviour on the same GameObject. Start finds that behaviour and registers this
 * handler, and from then on the behaviour calls OnTrackableStateChanged on each status change. A
 * found status enables renderers, colliders and canvases in the whole child hierarchy, and any
 * other status disables them. Subclasses can override Start and the two visibility methods.
 */
using UnityEngine;
using Vuforia;

public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler {
    /// <summary>
    /// Set in Start, and stays null if the GameObject has no TrackableBehaviour, in which case no
    /// events arrive.
    /// </summary>
    protected TrackableBehaviour mTrackableBehaviour;

    protected virtual void Start() {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour) {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }

    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus) {
        // Any of the three tracking states counts as found, so moving between them re-enables the
        // children each time.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
            OnTrackingFound();
        }
        else if (previousStatus == TrackableBehaviour.Status.TRACKED &&
                 newStatus == TrackableBehaviour.Status.NOT_FOUND) {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
            OnTrackingLost();
        }
        else {
            OnTrackingLost();
        }
    }

    protected virtual void OnTrackingFound() {
        // Passing true includes inactive children, so components under disabled objects are
        // switched too.
        var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        foreach (var component in rendererComponents)
            component.enabled = true;
        foreach (var component in colliderComponents)
            component.enabled = true;
        foreach (var component in canvasComponents)
            component.enabled = true;
    }


    protected virtual void OnTrackingLost() {
        var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        foreach (var component in rendererComponents)
            component.enabled = false;
        foreach (var component in colliderComponents)
            component.enabled = false;
        foreach (var component in canvasComponents)
            component.enabled = false;
    }
}
