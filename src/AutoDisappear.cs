/*
 * Fades the attached CanvasGroup from fully opaque to fully transparent over disappearTime
 * seconds, and starts the fade again each time the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class AutoDisappear : MonoBehaviour {
    public float disappearTime = 3f;

    private void OnEnable()
    {
        StartCoroutine(DisAppear());
    }

    IEnumerator DisAppear()
    {
        float t = 0f;
        CanvasGroup cg =this.GetComponent<CanvasGroup>();
        cg.alpha = 1f;
        // If disappearTime is 0 or less, the loop never runs and alpha stays at 1.
        while(t < disappearTime)
        {
            t += Time.deltaTime;
            cg.alpha =  1 - (t/disappearTime);
            yield return null;
        }
    }
}
