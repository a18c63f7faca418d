/*
 * Drives one circular content cell. SetContentCell fills in the title, date and link, restarts the
 * thumbnail download and sizes the circle. Update then fades the text group and the image toward
 * the targets that SetTextAlpha sets. The thumbnail coroutine replaces the shown sprite only when
 * a download succeeds, and it destroys the previous sprite and texture it created. A tap routed to
 * PointClick opens the stored link through the platform URL handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;

public class ContentCircleContainer : MonoBehaviour {

    public string thumburl;
    public string youtubeLink;
    public Image thumb;
    public Text title;
    public Text datetime;
    public RectTransform circle;
    public CanvasGroup textgroup;

    private float textalpha = 1;
    private float imagealpha = 1;
    private Coroutine thumbRoutine;
    private Sprite thumbSprite;
    private bool dateMoved;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
        // Closes a fraction of 10 × deltaTime of the remaining gap each frame, so at 60 fps about
        // a sixth of the gap closes per frame; the image alpha below is applied at once instead.
        textgroup.alpha = Mathf.Lerp(textgroup.alpha, textalpha, 10 * Time.deltaTime);
        Color color =  thumb.color;
        color.a = imagealpha;
        thumb.color = color;
	}

    private void OpenYoutubeLink()
    {
        Application.OpenURL(youtubeLink);
    }

    public void SetTextAlpha(float alpha)
    {
        textalpha = alpha;
        // Keeps the image visible even when the text is hidden: alpha 0 gives 0.4, 0.5 gives 0.7
        // and 1 gives 1.0.
        imagealpha = 0.4f + (alpha * 0.6f);
    }

    public void PointClick()
    {
        OpenYoutubeLink();
    }

    public void SetContentCell(string titlestr, string datestr, string youtubelinkurl, string thumbimageurl, float pos)
    {
        title.text = titlestr;
        datetime.text = datestr;
        youtubeLink = youtubelinkurl;
        thumburl = thumbimageurl;
        // Stops a download still running for the previous content, so a late response cannot
        // overwrite the new thumbnail.
        if (thumbRoutine != null) StopCoroutine(thumbRoutine);
        thumbRoutine = StartCoroutine(GetThumbTexture());
        StartCoroutine(SetTimeTextPosition());
        // Converts pos from canvas units to pixels; the scale below then equals Screen.width /
        // CANVAS_WIDTH, and a pos of 0 makes that 0/0.
        float width = Screen.width * pos / MainView.CANVAS_WIDTH;
        circle.sizeDelta = new Vector2(width, width);
        circle.anchoredPosition = new Vector2(width / 2, 0);
        circle.localScale = Vector3.one * (width / pos);
    }

    IEnumerator SetTimeTextPosition()
    {
        int width = CalculateLengthOfMessage(title.text);
        // Waits until the frame is drawn, so the newly set title has been laid out before the date
        // is moved.
        yield return new WaitForEndOfFrame();
        // Titles over 30 characters are assumed to wrap, so the date is moved down 56 units, once
        // for a reused cell.
        if (title.text.Length > 30 && !dateMoved)
        {
            dateMoved = true;
            var posY = datetime.GetComponent<RectTransform>().localPosition.y - 56;
            datetime.GetComponent<RectTransform>().localPosition = new Vector3(0, posY, 0);
        }
    }

    /// <summary>
    /// Sums each character's advance at the title's font size; for example, advances of 10 and 12
    /// give 22.
    /// </summary>
    int CalculateLengthOfMessage(string message)
    {
        int totalLength = 0;

        Font font = title.font;
        CharacterInfo charInfo = new CharacterInfo();

        foreach (char c in message)
        {
            font.GetCharacterInfo(c, out charInfo, title.fontSize);
            totalLength += charInfo.advance;
        }

        return totalLength;
    }

    IEnumerator GetThumbTexture()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(thumburl))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                byte[] results = www.downloadHandler.data;
                // The 2×2 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image.
                Texture2D thumbTexture = new Texture2D(2, 2);
                thumbTexture.LoadImage(results);
                var rect = new Rect(0, 0, thumbTexture.width, thumbTexture.height);
                var sp = Sprite.Create(thumbTexture, rect, new Vector2(.5f, .5f));
                // Frees the earlier sprite and its texture, which this coroutine created, so
                // repeated loads do not pile them up.
                if (thumbSprite != null) { Destroy(thumbSprite.texture); Destroy(thumbSprite); }
                thumb.sprite = thumbSprite = sp;
            }
        }
    }
}
