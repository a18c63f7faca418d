/*
 * Base class for views that cross-fade between a ring and a mask. Subclasses override SetViewState
 * and call ChangeView: a value of 0 shows the ring and the title, and a value of 1 shows only the
 * mask.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentView : MonoBehaviour {

    public CanvasGroup maskgroup;
    public CanvasGroup ringgroup;

    public RectTransform maskrect;
    public RectTransform ring;

    private Vector2 maskDefault = new Vector2(450f, 450f);
    private float maskMax = 800f;

    public Text title;
    protected bool btnEnable;

    // Use this for initialization
    protected virtual void Start () {

    }

    // Update is called once per frame
    protected virtual void Update () {

    }

    protected virtual void OnDestroy()
    {

    }

    public virtual void SetViewState(float value)
    {

    }

    protected void ChangeView(float alphavalue)
    {
        maskgroup.alpha = alphavalue;
        ringgroup.alpha = 1-alphavalue;
        Color color = title.color;
        color.a = (1-alphavalue) * 0.6f;
        title.color = color;
        // Both rects grow from 450 by up to 800; a value of 0.5 gives 450 + 400 = 850 on each
        // side.
        float maskscale = maskMax * alphavalue;
        maskrect.sizeDelta = new Vector2(maskDefault.x + maskscale, maskDefault.y + maskscale);
        ring.sizeDelta = new Vector2(maskDefault.x + maskscale, maskDefault.y + maskscale);
    }
}
