/*
 * Builds a horizontally snapping carousel of video cells from the server's "s20" list. Start
 * allocates the lists, requests the list and subscribes to ServerAPIEvent, and the handler
 * rebuilds the carousel when the JSON differs from the copy in PlayerPrefs or on the first
 * response of the session. delayedDestroyChild removes the old cells and indicator dots, waits
 * until they are gone, then creates one cell per result. videourls and videocells are filled in
 * the same order, so a carousel index picks the matching URL in PlayVideo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class VideoView : ContentView {
    public Transform contentParent;
    public HorizontalScrollSnap horizontal;
    public GameObject contentcircle;
    public CanvasGroup btnGroup;
    public VideoIndicator videoindicator;
    private List<String> videourls;
    private List<GameObject> videocells;
    public Text debugvideoText;
    public bool checkVideoList;
    
    private bool isIPhoneX;
    private bool firstLoad;

    public static int CONTENT_WIDTH = 934;
    
    protected override void Start() {
        videourls = new List<String>();
        videocells = new List<GameObject>();
        
        // Only an exact 1125 by 2436 screen sets isIPhoneX, which SetViewState uses to round
        // visibility up.
        if (Screen.width == 1125 && Screen.height == 2436) {
            isIPhoneX = true;
        }
        ClientManager.GetInstance.ServerAPI_S20();
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
    }

    protected override void OnDestroy() {
        ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
    }

    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e) {
        if (e.Status == "s20") {
            if (e.MetadataList.meta.code == 200) {
                var results = e.MetadataList.result;
                if (results.Length > 0) {
                    // Three cases rebuild: nothing cached, cached JSON differs, or an unchanged
                    // cache on the first response this session; an empty result list never clears
                    // the existing cells.
                    if (!PlayerPrefs.HasKey("video_content")) {
                        PlayerPrefs.SetString("video_content", e.JsonString);
                        ResetVideoData(results);
                    }
                    else if (PlayerPrefs.GetString("video_content") != e.JsonString) {
                        PlayerPrefs.SetString("video_content", e.JsonString);
                        ResetVideoData(results);
                    }
                    else if (!firstLoad) {
                        firstLoad = true;
                        ResetVideoData(results);
                    }
                }
            }
        }
    }

    protected override void Update() {
        if (Input.GetKeyDown("v")) {
            
        }
    }

    public void SetVideoCellText(int id) {
        // Negative ids become 0; only the cell at id gets text alpha 1 and the rest get 0, so an
        // id past the end hides every text.
        if (id < 0 ) id = 0;
        for (int i = 0; i < videocells.Count; i++) {
            float alpha = 0;
            if (i == id) alpha = 1;
            GameObject cell = videocells[i];
            cell.GetComponent<ContentCircleContainer>().SetTextAlpha(alpha);
        }
    }

    IEnumerator delayedDestroyChild(Result[] results) {
        //Clear Cells
        videocells.Clear();

        
        // Destroy takes effect at the end of the frame, so the loop below polls every 0.05 seconds
        // until childCount reaches zero before new cells are added.
        foreach (Transform child in contentParent) {
            Destroy(child.gameObject);
        }
        while(contentParent.childCount > 0) {
            yield return new WaitForSeconds(0.05f);
        }
        
        foreach (Transform child in videoindicator.transform) {
            Destroy(child.gameObject);
        }
        while(videoindicator.transform.childCount > 0) {
            yield return new WaitForSeconds(0.05f);
        }
        
        videoindicator.RemoveDots();
        videourls.Clear();
        for (int i = 0; i < results.Length; i++) {
            Result r = results[i];
            GameObject circle = Instantiate(contentcircle);
            circle.transform.SetParent(contentParent);
            // The thumbnail image URL is built from the result's vParam.
            string circleURL = "https://img.youtube.com/vi/" + r.vParam + "/hqdefault.jpg";
            circle.GetComponent<ContentCircleContainer>().SetContentCell(r.title, r.date, r.linkUrl, circleURL, CONTENT_WIDTH);
            videourls.Add(r.linkUrl);
            videocells.Add(circle);
        }
        videoindicator.SetActiveDots(results.Length);
        horizontal.SetContentSpread();
    }

    void ResetVideoData(Result[] results) {
        // Setting firstLoad here stops the handler's unchanged-cache case from rebuilding a second
        // time.
        firstLoad = true;
        StartCoroutine(delayedDestroyChild(results));
    }

    public void PlayVideo() {
        if (!btnEnable) return;
        int id = horizontal.CurrentScreen();
        if (id < 0) {
            id = 0;
        }
        // Guards against an index beyond the URL list, for example before the first rebuild
        // finishes.
        if (id >= videourls.Count) return;
        Application.OpenURL(videourls[id]);
    }

    public override void SetViewState(float value) {
        // This view uses the upper part of the shared range: 1.5 gives 0.5, 2 gives 1, and any
        // value up to 1 gives 0.
        float newvalue = value > 1 ? value - 1 : 0;
        // On that screen anything above 0.93 counts as fully shown, so 0.95 becomes 1.
        if (isIPhoneX && newvalue > 0.93f) newvalue = 1;
        
        ChangeView(newvalue);
        
        btnEnable = newvalue >= 0.99f;
        btnGroup.alpha = newvalue;
        if (newvalue >= 0.99f) {
            // checkVideoList makes the list refresh and the analytics event happen once per
            // showing, until a lower value resets it.
            if (!checkVideoList) {
                checkVideoList = true;
                ClientManager.GetInstance.ServerAPI_S20();
                UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_VIDEO, UnpackFirebaseAnalytics.ITEM_ID_VIDEO, UnpackFirebaseAnalytics.ITEM_NAME_VIDEO_LIST);
            }
        }
        else {
            checkVideoList = false;
        }
    }
}
