/*
 * Shows whether a color choice is selected by scaling its toggle object between two uniform sizes;
 * disabling the button clears its selection.
 */
using UnityEngine;

public class LandyardUIColorButton : MonoBehaviour
{
    public GameObject toggle;
    public bool isSelected;
    public float baseSize = 0.7f;
    public float selectedSize = 0.8f;


    public void OnDisable()
    {
        isSelected = false;
        AutoToggle();
    }

    /// <summary>
    /// Reads isSelected, so callers set that field before calling, as LandyardUIControl does.
    /// </summary>
    public void AutoToggle()
    {
        if (isSelected)
        {
            toggle.transform.localScale = new Vector3(selectedSize, selectedSize, selectedSize);
        }
        else
        {
            toggle.transform.localScale = new Vector3(baseSize, baseSize, baseSize);
        }
    }

}
