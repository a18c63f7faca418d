/*
 * Shows one guide panel with its title and subtitle, chosen by which ContentDownloader flag is
 * set, and uses the landscape or portrait wording. Start sets the OS guide text and the default
 * panel's sprite. Start and Update then both hide every panel and show the chosen one, so the
 * choice follows flag changes every frame. The four string arrays and norlenorImages share one
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARNorlenorPopup : MonoBehaviour {

    public bool isLandscape;

    public GameObject[] norlenorImages;
    public Text title;
    public Text subtitle;
    public Sprite androidcorch;
    public Sprite ioscorch;
    public Text osguide;
    /// <summary>
    /// Index order must match norlenorImages and the other three arrays: 0 default, 1 Wi-Fi, 2 unveil,
    /// 3 lanyard.
    /// </summary>
    private string[] portraitTitles = new string[]{
        "Get more information\non the next Unpacked",
        "How to connect to Wi-Fi",
        "Introducing\nthe Galaxy S9 in AR",
        "See how the Galaxy S9\nlooks in your hand"
        };
    private string[] portraitSubTitles = new string[] { 
        "Please scan any Quavilor or Galaxy logo\nnear you to enjoy AR experiences",
        "Please scan the Wi-Fi icon\non the main screen",
        "Please scan the Dandelion\non the main screen",
        "Please scan your badge\nto view more content"
        };
    private string[] landscapeTitles = new string[]{ 
        "Get more information on the next Unpacked", 
        "How to connect to Wi-Fi",
        "Introducing the Galaxy S9 in AR",
        "See how the Galaxy S9 looks in your hand"
        };
    private string[] landscapeSubTitles = new string[] { 
        "Please scan any Quavilor or Galaxy logo near you to enjoy AR experiences",
        "Please scan the Wi-Fi icon on the main screen",
        "Please scan the Dandelion on the main screen",
        "Please scan your badge to view more content"
        };
    // Use this for initialization
    void Start () {
        // Landscape text stays on one line; portrait text breaks at \n to fit the narrower width.
        if(isLandscape)
        {
            osguide.text = "AR content require devices running operating systems later than Android Kitkat";
        }
        else
        {
            osguide.text = "AR content require devices running operating systems\nlater than Android Kitkat";
        }
        // Only the default panel's Image gets a sprite here, and it is the Android one.
        norlenorImages[0].GetComponent<Image>().sprite = androidcorch;

        foreach (GameObject go in norlenorImages)
        {
            go.SetActive(false);
        }

        // Later checks override earlier ones, so lanyard wins over unveil, and unveil over Wi-Fi:
        // with isWifi and isLanyard both true, the index is 3.
        int activeIndex = 0;

        if (ContentDownloader.isWifi)
        {
            activeIndex = 1;
        }
        if (ContentDownloader.isNorlenorUnveil)
        {
            activeIndex = 2;
        }
        if (ContentDownloader.isLanyard)
        {
            activeIndex = 3;
        }

        // norlenorImages must hold at least four entries, or index 3 is out of range.
        norlenorImages[activeIndex].SetActive(true);
        title.text = isLandscape ? landscapeTitles[activeIndex] : portraitTitles[activeIndex];
        subtitle.text = isLandscape ? landscapeSubTitles[activeIndex] : portraitSubTitles[activeIndex];
    }
	
	// Update is called once per frame
	void Update () {
		// Runs the same selection as Start again every frame, so a flag change shows within one
		// frame.
		foreach(GameObject go in norlenorImages)
        {
            go.SetActive(false);
        }

        int activeIndex = 0;

        if (ContentDownloader.isWifi)
        {
            activeIndex = 1;
        }
        if (ContentDownloader.isNorlenorUnveil)
        {
            activeIndex = 2;
        }
        if (ContentDownloader.isLanyard)
        {
            activeIndex = 3;
        }

        norlenorImages[activeIndex].SetActive(true);
        title.text = isLandscape ? landscapeTitles[activeIndex] : portraitTitles[activeIndex];
        subtitle.text = isLandscape ? landscapeSubTitles[activeIndex] : portraitSubTitles[activeIndex];
    }
}
