/*
 * Drives the lanyard color picker UI. It keeps one color button enlarged for the current index,
 * passes color choices to an AnimationBlender on the phone model, and moves the guide and button
 * pivots to follow device orientation. Awake gathers the color buttons under colorButtonPivot and
 * the model's child animators. OnEnable reapplies the stored index to the buttons, and Update
 * polls orientation every frame. ChangeModelColor is the single path that updates both the model
 * and colorindex, and ResetModelColor and RefreshModelColor reuse it.
 */
using UnityEngine;

public class LandyardUIControl : MonoBehaviour
{
    public string modelName = "S9_phone";
    LandyardUIColorButton[] colorButtons;
    public GameObject s9Model;


    public RectTransform colorButtonPivot;
    public RectTransform guidePivotPotrit;
    public RectTransform guidePivotLandscape;
    public float backRotation = 180;

    int colorindex = 0;
    Animator[] modelChildrenAnimators;
    private void Awake()
    {
        if (colorButtonPivot)
        {
            colorButtons = colorButtonPivot.GetComponentsInChildren<LandyardUIColorButton>();
        }

        if (s9Model)
        {
            AnimationBlender animationBlender = s9Model.GetComponent<AnimationBlender>();
            Animator[] childAnimators = s9Model.GetComponentsInChildren<Animator>();
            // Skips the first Animator found, which is the model's own when the root has one,
            // since GetComponentsInChildren includes the root; the model needs at least one
            // Animator for this length to be valid.
            modelChildrenAnimators = new Animator[childAnimators.Length - 1];
            for (int i = 0; i < childAnimators.Length - 1; i++)
            {
                modelChildrenAnimators[i] = childAnimators[i + 1];
            }
        }
    }


    private void Start()
    {
        // Starts in the portrait layout before the first orientation check runs.
        colorButtonPivot.rotation = Quaternion.identity;
        guidePivotPotrit.rotation = Quaternion.identity;
        guidePivotPotrit.gameObject.SetActive(true);
        guidePivotLandscape.gameObject.SetActive(false);
    }
    DeviceOrientation prevOrientation;
    private void OnEnable()
    {
        // Relies on colorButtons having been gathered in Awake.
        ChangeColorButton(colorindex);
        prevOrientation = Input.deviceOrientation;
    }

    private void Update()
    {
        CheckOrientation();
    }

    void CheckOrientation()
    {


        // FaceUp, FaceDown and Unknown match no case, so whichever layout was last applied stays
        // in place.
        switch (Input.deviceOrientation)
        {
            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
                guidePivotPotrit.gameObject.SetActive(true);
                guidePivotPotrit.rotation = Quaternion.identity;
                guidePivotLandscape.gameObject.SetActive(false);
                colorButtonPivot.rotation = Quaternion.identity;
                break;

            case DeviceOrientation.LandscapeLeft:
                guidePivotPotrit.gameObject.SetActive(false);
                guidePivotLandscape.gameObject.SetActive(true);
                // In LandscapeLeft the landscape guide is turned 180 degrees about Z while the
                // buttons stay upright; LandscapeRight does the reverse.
                guidePivotLandscape.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
                colorButtonPivot.rotation = Quaternion.identity;
                break;

            case DeviceOrientation.LandscapeRight:
                guidePivotPotrit.gameObject.SetActive(false);
                guidePivotLandscape.gameObject.SetActive(true);
                guidePivotLandscape.rotation = Quaternion.identity;
                colorButtonPivot.rotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
                break;
        }
    }


    public void ChangeModelColor(int index)
    {
        if (s9Model == null)
        {
            // The name lookup runs only when no model reference is set, and the model must exist
            // under modelName for the next line to succeed.
            s9Model = GameObject.Find(modelName);
        }

        AnimationBlender animationBlender = s9Model.GetComponent<AnimationBlender>();
        if (animationBlender)
        {
            // index is passed through unchanged, so button order and blender animation order must
            // match.
            animationBlender.ChangeAnimation(index);
        }

        ChangeColorButton(index);
        // Stored after the update so RefreshModelColor and OnEnable can reapply the same choice.
        colorindex = index;
    }


    public void ResetModelColor()
    {


        ChangeModelColor(0);
    }

    public void RefreshModelColor()
    {
        ChangeModelColor(colorindex);
    }


    void ChangeColorButton(int index)
    {
        // An index outside the button range leaves every button at base size.
        for (int i = 0; i < colorButtons.Length; i++)
        {
            if (i == index)
            {
                colorButtons[i].isSelected = true;
                colorButtons[i].AutoToggle();
            }
            else
            {
                colorButtons[i].isSelected = false;
                colorButtons[i].AutoToggle();
            }
        }
    }



}
