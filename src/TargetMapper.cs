/*
 * Base component for content tied to a Vuforia target. When told a target was found, it attaches
 * itself to the target or the AR camera with a fixed offset and shows its children. It then
 * restarts animations, activates listed objects, applies a post-processing profile and camera
 * animation, raises onFoundTracked, and reports arEvent to ARManager. OnTrackingFound and
 * OnTrackingLost are public and virtual and are called from outside. The lost path reverses most
 * of this, but it does not stop the camera animation or change the object's parent. arCamera comes
 * from Camera.main in Start unless SetARCamera set it first.
 */
using System.Collections.Generic;
using UnityEngine;
using Vuforia;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;

public class TargetMapper : MonoBehaviour {

    /// <summary>
    /// Trackable Target Object
    /// </summary>
    public List<string> targetNames;
    public AREvent arEvent;

    public bool resetAnimation = true;
    public AttachMode attachMode = AttachMode.ATTACH_TARGET;
    /// <summary>
    /// Local offset applied after reparenting in both attach modes.
    /// </summary>
    public Vector3 attachPositon = Vector3.zero;
    public Vector3 attachRotation = Vector3.zero;
    public float smoothRate = 0.5f;
    public bool extendedMode = false;
    /// <summary>
    /// When true, found and lost toggle child Renderers and Canvases while leaving the objects
    /// active.
    /// </summary>
    public bool childAction = true;

    [Header("UI Events")]
    public bool childActivate = false;
    public UnityEvent onFoundTracked;
    public UnityEvent onLostTracked;

    [Header("Post Processing")]
    public PostProcessingProfile postProcessingProfile;

    [Header("Camera Effect")]
    public RuntimeAnimatorController cameraAnimator;

    [Header("Active Objects")]
    public GameObject[] actObjects;
    public GameObject[] disObjects;

    protected Camera arCamera;
    protected TrackableBehaviour marker;

    

    protected bool bTracked = false;
    public virtual void Start () {
        // Keeps a camera supplied through SetARCamera before Start.
        if (arCamera == null) {
            arCamera = Camera.main;
        }

        if (childActivate)
        {
            SetChildActivate(false);
        }

    }

    public void SetARCamera(Camera _arCamera) {
        arCamera = _arCamera;
    }


    public virtual void ResetPose(TrackableBehaviour target)
    {
        marker = target;

        switch (attachMode) {
            case AttachMode.ATTACH_TARGET:
                this.transform.parent = target.transform;
                this.transform.localPosition = attachPositon;
                this.transform.localRotation = Quaternion.Euler(attachRotation);
                break;
            case AttachMode.ATTACH_CAMERA:
                // Needs arCamera; in this mode the content follows the camera instead of the
                // target.
                this.transform.parent = arCamera.transform;
                this.transform.localPosition = attachPositon;
                this.transform.localRotation = Quaternion.Euler(attachRotation);
                break;

        }

    }

    public void SetChildAction(bool activate) {
        // Passing true also reaches components under inactive objects, so their state is already
        // set when those objects are activated.
        Renderer[] rendererComponents = this.GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = this.GetComponentsInChildren<Collider>(true);

        // Basic AR Asset
        Canvas[] canvasComponents = this.GetComponentsInChildren<Canvas>(true);

        // Disable rendering:
        foreach (Renderer component in rendererComponents)
        {
            component.enabled = activate;
        }

        // Disable canvas':
        foreach (Canvas component in canvasComponents)
        {
            component.enabled = activate;
        }


    }

    public void SetChildActivate(bool activate) {
        // Only direct children are toggled; deeper objects follow through the hierarchy.
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(activate);
        }
    }

    public void ResetCurrentAnimation() {
        Animator[] animators =  this.GetComponentsInChildren<Animator>(true);
        foreach (Animator animator in animators) {
            // Enabling first lets an animator that was switched off be restarted too.
            animator.enabled = true;
            AnimatorStateInfo animationState = animator.GetCurrentAnimatorStateInfo(0);
            // Replays whatever state layer 0 is in from its beginning, rather than a fixed state.
            animator.Play(animationState.shortNameHash, 0, 0f);
       }
    }

    public virtual void OnTrackingFound(TrackableBehaviour target)
    {
        bTracked = true;
        // ResetPose is virtual, so subclasses change placement here before the content is shown.
        ResetPose(target);

        if (childActivate)
        {
            SetChildActivate(true);
        }
        if (childAction) {
            SetChildAction(true);
        }

        if (resetAnimation) {
            ResetCurrentAnimation();
        }

        // Null entries in the object arrays are skipped.
        if (actObjects != null) {
            foreach (GameObject obj in actObjects) {
                if (obj)
                    obj.transform.gameObject.SetActive(true);
            }
        }

        ActivatePostProcessingProfile();
        PlayCameraAnimation();
        onFoundTracked.Invoke();

        // The event is sent only when an ARManager instance exists.
        if (ARManager.Instance)
            ARManager.Instance.SendArEvent(arEvent);
    }

    public virtual void OnTrackingLost(TrackableBehaviour target)
    {
        bTracked = false;

        // Resetting on loss as well means hidden content starts from the beginning when it is
        // found again.
        if (resetAnimation)
        {
            ResetCurrentAnimation();
        }

        if (childAction) {
            SetChildAction(false);
        }

        if (childActivate)
        {
            SetChildActivate(false);
        }

        if (disObjects != null)
        {
            foreach (GameObject obj in disObjects)
            {
                if (obj)
                    obj.transform.gameObject.SetActive(false);
            }
        }

        // Clears the camera's profile whether or not this mapper was the one that set it.
        DisablePostProcessingProfile();
        onLostTracked.Invoke();
    }

    public virtual void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {



    }

    #region Post Processing
    public void ActivatePostProcessingProfile()
    {
        // Does nothing without both a camera and a profile, or when the camera has no
        // PostProcessingBehaviour.
        if (arCamera && postProcessingProfile) {
            PostProcessingBehaviour postProcessingBehaviour = arCamera.GetComponent<PostProcessingBehaviour>();
            if (postProcessingBehaviour) {
                postProcessingBehaviour.profile = postProcessingProfile;
                postProcessingBehaviour.enabled = true;
            }
        }
    }

    public void DisablePostProcessingProfile()
    {
        if (arCamera)
        {
            PostProcessingBehaviour postProcessingBehaviour = arCamera.GetComponent<PostProcessingBehaviour>();
            if (postProcessingBehaviour)
            {
                postProcessingBehaviour.profile = null;
                postProcessingBehaviour.enabled = false;
            }
        }
    }
    #endregion

    #region Camera Effect
    public void PlayCameraAnimation() {
        if (arCamera && cameraAnimator) {
            Animator animator = arCamera.GetComponent<Animator>();
            if (animator)
            {
                // Swaps the camera Animator's controller, replacing any controller it had.
                animator.runtimeAnimatorController = cameraAnimator;
                animator.enabled = true;
            }
        }
    }

    public void StopCameraAnimation()
    {
        if (arCamera)
        {
            Animator animator = arCamera.GetComponent<Animator>();
            if (animator)
            {
                animator.runtimeAnimatorController = null;
                animator.enabled = false;
            }
        }
    }
    #endregion
    

}
