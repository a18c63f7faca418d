/*
 * Places a button at the canvas's top-right corner and shows a badge while a content update is
 * pending. On press it either asks for that update, or refreshes server data and loads the AR
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using System.Text; 

public class ARBtn: MonoBehaviour
{
  public GameObject badge;
  public int topMargin;
  public int rightMargin;
  void Start()
  {
    // Canvas height in canvas units: the width is fixed at MainView.CANVAS_WIDTH and the height
    // follows the screen aspect, e.g. a width of 1080 on a 1080x2340 screen gives 2340.
    float scale = (float)MainView.CANVAS_WIDTH * Screen.height / Screen.width;
    int halfwidth = rightMargin + (int)(this.GetComponent<RectTransform>().rect.width / 2);
    int halfheight = topMargin + (int)(this.GetComponent<RectTransform>().rect.height / 2);
    // Positions are measured from the canvas centre, e.g. width 1080, margin 20 and a 100-wide
    // button give 540 - (20 + 50) = 470.
    int posx = MainView.CANVAS_WIDTH / 2 - halfwidth;
    int posy = (int)(scale / 2) - halfheight;

    this.transform.localPosition = new Vector3(posx, posy, 0);
  }

  void Update()
  {
    badge.SetActive(AuthUser.UpdateEnable);
  }

  public void ARScene()
  { 
    // Presses are ignored while a download is running.
    if(AuthUser.Updating) { return; }
    if(AuthUser.UpdateEnable) {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("callupdatepopup", 0, true));
    }
    else {
      ContentDownloader.GetInstance.CheckEncodeEmail();
      ClientManager.GetInstance.ServerAPI_TIMETABLE();
      if(PlayerPrefs.HasKey("qrimage") && PlayerPrefs.GetString("qrimage") == "Y") {
        ClientManager.GetInstance.ServerAPI_TIMETABLE();
        ClientManager.GetInstance.ServerAPI_CAMERA();
      }
      SceneManager.LoadScene("ARLoading");
    }
  }
}
