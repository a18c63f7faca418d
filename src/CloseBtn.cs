/*
 * Places a button at the canvas's top-right corner using the same formula as ARBtn, and loads the
 * scene named in scenename when it is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CloseBtn: MonoBehaviour
{
  public int topMargin;
  public int rightMargin;
  public string scenename;
  void Start()
  {
    float scale = (float)MainView.CANVAS_WIDTH * Screen.height / Screen.width;
    int halfwidth = rightMargin + (int)(this.GetComponent<RectTransform>().rect.width / 2);
    int halfheight = topMargin + (int)(this.GetComponent<RectTransform>().rect.height / 2);
    int posx = MainView.CANVAS_WIDTH / 2 - halfwidth;
    int posy = (int)(scale / 2) - halfheight;

    this.transform.localPosition = new Vector3(posx, posy, 0);
  }

  public void LoadScene()
  { 
    // The scene must be in the build settings, or loading fails.
    SceneManager.LoadScene(scenename);
  }
}
