using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System.Text; 
using System;

public class ContentUpdatePopup: MonoBehaviour
{
  public Text debugText;
  public Text downloadText;
  public Image bar;
  /// <summary>
  /// The popup starts hidden. The handler is on a static event, so it still receives updates while
  /// the object is inactive.
  /// </summary>
  void Start()
  {
    downloadText.text = "Please wait while require content is downloaded.\nIt may takes time depends on your network speed.";
    this.gameObject.SetActive(false);
    ContentUpdateEvent.ContentUpdateEventHandler += OnContentUpdateEventHandler;
  }

  void Update()
  {
    // Runs every frame to keep the popup last among its siblings, which draws it over them.
    this.GetComponent<RectTransform>().SetAsLastSibling();
  }

  void OnDestroy()
  {
    ContentUpdateEvent.ContentUpdateEventHandler -= OnContentUpdateEventHandler;
  }

  protected virtual void OnContentUpdateEventHandler(object sender, ContentUpdateEventArgs e)
  {
    if(e.Status == "startupdate") {
      if(PlayerPrefs.HasKey("downloading")) { downloadText.text = PlayerPrefs.GetString("downloading"); }
      debugText.text = "Downloading...";
      CancelInvoke("EndUpdate");
      // The bar's x scale runs from 0 to 1 and follows Progress directly.
      bar.GetComponent<RectTransform>().localScale = new Vector3(0, 1, 1);
      this.gameObject.SetActive(true);
    }
    else if(e.Status == "onupdate") {
      this.gameObject.SetActive(true);
      bar.GetComponent<RectTransform>().localScale = new Vector3(e.Progress, 1, 1);
      int progressnum = (int)(e.Progress * 100);
      debugText.text = progressnum.ToString()+"%";
    }
    else if(e.Status == "endupdate") {
      bar.GetComponent<RectTransform>().localScale = new Vector3(e.Progress, 1, 1);
      int progressnum = (int)(e.Progress * 100);
      debugText.text = progressnum.ToString()+"%";
      // Hides after 1 s so the final percentage stays visible. This happens after failures too;
      // a new update within that second cancels it.
      Invoke("EndUpdate", 1.0f);
    }
  }
  void EndUpdate(){
    this.gameObject.SetActive(false);
  }
}
