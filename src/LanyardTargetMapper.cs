/*
 * Extends TargetMapper for the lanyard content. It shows the lanyard scene and restarts its screen
 * animation on its own found and lost events. It also places itself differently depending on which
 * target was detected. Targets listed in tagetNames2 get the second attach offset and show the
 * color-change UI. Any other target uses the base placement and shows the guide.
 */
using System.Collections.Generic;
using UnityEngine;
using Vuforia;

public class LanyardTargetMapper : TargetMapper
{
    public List<string> tagetNames2;
    public GameObject GuideObject;
    public GameObject ChangeColorObject;
    public LandyardUIControl uiControl;
    public Animator displayOn;
    public GameObject lanyardScene;

    public Vector3 attachPosition2 = Vector3.zero;
    public Vector3 attachRotation2 = Vector3.zero;

    private void OnEnable()
    {
        // Overrides the inspector value on every enable, so the base class never restarts
        // animations for this mapper.
        resetAnimation = false;
        // Added on enable and removed on disable, so re-enabling does not stack duplicate
        // handlers.
        onFoundTracked.AddListener(OnLanyardFound);
        onLostTracked.AddListener(OnLanyardLost);

    }

    void OnDisable()
    {
        onFoundTracked.RemoveListener(OnLanyardFound);
        onLostTracked.RemoveListener(OnLanyardLost);
    }

    void OnLanyardFound()
    {
        lanyardScene.SetActive(true);
        // Restarts screen_ani on layer 0 from normalized time 0 every time the target is found.
        displayOn.Play("screen_ani", 0, 0);

    }

    void OnLanyardLost()
    {
        lanyardScene.SetActive(false);
    }


    public override void ResetPose(TrackableBehaviour target)
    {
        if (this == null)
        {
            return;
        }
        // List.Find returns null for a string that isn't in the list, so this branch handles
        // targets not named in tagetNames2.
        if (tagetNames2.Find(x => x == target.TrackableName) == null)
        {
            base.ResetPose(target);
            GuideObject.SetActive(true);
            ChangeColorObject.SetActive(false);
        }
        else
        {
            switch (attachMode)
            {
                case AttachMode.ATTACH_TARGET:
                    this.transform.parent = target.transform;
                    this.transform.localPosition = attachPosition2;
                    this.transform.localRotation = Quaternion.Euler(attachRotation2);
                    break;
                case AttachMode.ATTACH_CAMERA:
                    // In camera mode the reparenting is skipped when no AR camera is set, leaving
                    // the object where it was.
                    if (arCamera)
                    {
                        this.transform.parent = arCamera.transform;
                        this.transform.localPosition = attachPosition2;
                        this.transform.localRotation = Quaternion.Euler(attachRotation2);
                    }
                    break;
            }
            GuideObject.SetActive(false);
            ChangeColorObject.SetActive(true);

        }
        Debug.Log("Reset Pose");
    }
}
