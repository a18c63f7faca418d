/*
 * A list cell that shows a title, a date and a thumbnail downloaded from thumburl, and opens
 * youtubeLink when tapped. SetContentCell stops any thumbnail load still running, so a reused cell
 * never ends up showing an older image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using System.IO;
using System.Collections;
using System.Collections.Generic;

public class ContentCell: MonoBehaviour
{
  public string thumburl;
  public string youtubeLink;
  public Image thumb;
  public Text title;
  public Text datetime;
  Coroutine thumbRoutine;
  Sprite thumbSprite;
  void Start()
  {
  }

  void OpenYoutubeLink()
  {
    Application.OpenURL(youtubeLink);
  }

  public void PointClick()
  {
    OpenYoutubeLink();
  }

  public void SetContentCell(string titlestr, string datestr, string youtubelinkurl, string thumbimageurl)
  {
    title.text = titlestr;
    datetime.text = datestr;
    youtubeLink = youtubelinkurl;
    thumburl = thumbimageurl;
    if (thumbRoutine != null) StopCoroutine(thumbRoutine);
    thumbRoutine = StartCoroutine(GetThumbTexture());
  }

  IEnumerator GetThumbTexture() 
  {
    using (UnityWebRequest www = UnityWebRequest.Get(thumburl))
    {
      yield return www.SendWebRequest();

      // On a failed request only the error is logged, and the previous thumbnail stays.
      if (www.isNetworkError || www.isHttpError) 
      {
        Debug.Log(www.error);
      }
      else 
      {
        byte[] results = www.downloadHandler.data;
        // The 2x2 size is only a starting value; LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(results);
        Rect rect = new Rect(0, 0, tex.width, tex.height);
        Sprite sp = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f));
        // The previous sprite and its texture are destroyed first, so repeated calls do not pile
        // up textures in memory.
        if (thumbSprite != null) { Destroy(thumbSprite.texture); Destroy(thumbSprite); }
        thumb.sprite = thumbSprite = sp;
      }
    }
  }
}
