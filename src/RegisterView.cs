/*
 * Drives the registration screen: a dim overlay, a registration form, a policy popup and a QR code
 * panel, each shown or hidden by setting its scale and alpha. Start restores saved texts and state
 * from PlayerPrefs and subscribes to ServerAPIEvent, after which responses arrive in
 * OnServerAPIEventHandler, keyed by status. The "s60" status decides whether the form or the dim
 * overlay is visible, while "g20" and "g60" carry a QR image URL that GetQRTexture downloads,
 * displays and saves to disk. SetViewState requests "s60" and logs an analytics event each time
 * the view becomes fully shown.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class RegisterView : ContentView {
    public CanvasGroup form;
    public CanvasGroup dimm;
    public CanvasGroup policypopup;
    public CanvasGroup qrcode;
    public Text firstname;
    public Text surname;
    public Text passcode;
    public Text dimmtext;
    public Text qrcomplete;
    public Text debugtext;
    public Image qrimage;
    public NativeShare share;
    /// <summary>
    /// True while the view is fully shown; it stops repeated server calls from SetViewState and
    /// gates the analytics events in the handler.
    /// </summary>
    public bool checkRegister;

    protected override void Start() {
        if (PlayerPrefs.HasKey("register-qrcomplete")) {
            qrcomplete.text = PlayerPrefs.GetString("register-qrcomplete");
        }
        
        if (PlayerPrefs.HasKey("register-dimmtext")) {
            dimmtext.text = PlayerPrefs.GetString("register-dimmtext");
        }
        
        // The form starts hidden and reopens below only if the saved flag is "Y".
        CloseForm();
        
        // The "register" key holds "Y" or "N"; a first run stores "N" so the later string
        // comparisons in the handler have a value to compare.
        if (!PlayerPrefs.HasKey("register")) {
            PlayerPrefs.SetString("register", "N");
        }
        else if (PlayerPrefs.GetString("register") == "Y") {
            OpenForm();
            CloseDimm();
        }

        // A saved QR image overrides the form state: both form and overlay close and the image
        // from disk is shown instead.
        if (PlayerPrefs.GetString("qrimage") == "Y") {
            CloseForm();
            CloseDimm();
            StartCoroutine(LoadQRImage());
        }
        
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
    }

    IEnumerator LoadQRImage() {
        yield return new WaitForEndOfFrame();
        string qrPath = Application.persistentDataPath + "/qrimage.png";
        // Reads the file written by GetQRTexture; ReadAllBytes throws if the file is absent,
        // leaving the QR panel closed.
        byte[] results = File.ReadAllBytes (qrPath);
        // LoadImage replaces the 2x2 size with the image's own dimensions, so the sprite rect
        // below covers the whole image.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(results);

        Rect rect = new Rect(0, 0, tex.width, tex.height);
        Sprite sp = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f));
        qrimage.sprite = sp;

        qrcode.GetComponent<RectTransform>().localScale = Vector3.one;
        qrcode.alpha = 1;
    }

    public void OpenPolicyPopup() {
        // btnEnable is set by SetViewState, so the popup opens only while the view is fully shown.
        if (!btnEnable) return;
        policypopup.GetComponent<RectTransform>().localScale = Vector3.one;
        policypopup.alpha = 1;
        UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_4, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_PP);
    }
    
    public void ClosePolicyPopup() {
        policypopup.GetComponent<RectTransform>().localScale = Vector3.zero;
        policypopup.alpha = 0;
    }

    public void CloseForm() {
        form.GetComponent<RectTransform>().localScale = Vector3.zero;
        form.alpha = 0;
    }

    public void OpenForm() {
        form.GetComponent<RectTransform>().localScale = Vector3.one;
        form.alpha = 1;
    }

    public void CloseDimm() {
        dimm.GetComponent<RectTransform>().localScale = Vector3.zero;
        dimm.alpha = 0;
    }

    public void OpenDimm() {
        dimm.GetComponent<RectTransform>().localScale = Vector3.one;
        dimm.alpha = 1;
    }

    public void CloseQRImage() {
        qrcode.GetComponent<RectTransform>().localScale = Vector3.zero;
        qrcode.alpha = 0;
    }

    protected override void OnDestroy() {
        ServerAPIEvent.ServerAPIEventHandler -= OnServerAPIEventHandler;
    }

    /// <summary>
    /// Receives every ServerAPIEvent, so it filters by Status; statuses and codes not matched below
    /// are ignored.
    /// </summary>
    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e) {
        if (e.Status == "g20") {
            if (e.Metadata.meta.code == 200) {
                PlayerPrefs.SetString("encodedEmail", e.Metadata.result.encodedEmail);
                // The download runs as a coroutine, so the panel appears at once and its sprite
                // updates only when the image arrives.
                StartCoroutine(GetQRTexture(e.Metadata.result.qrUrl));
                qrcode.GetComponent<RectTransform>().localScale = Vector3.one;
                qrcode.alpha = 1;
                CloseForm();
            }
            else if (e.Metadata.meta.code > 300 && e.Metadata.meta.code < 315) {
                share.ShowErrorAlert("Request Failed", e.Metadata.result.message);
            }
        }
        else if (e.Status == "g60") {
            if (e.Metadata.meta.code == 200) {
                StartCoroutine(GetQRTexture(e.Metadata.result.qrUrl));
                qrcode.GetComponent<RectTransform>().localScale = Vector3.one;
                qrcode.alpha = 1;
                if (checkRegister) {
                    UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_3, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_QR);
                }
            }
        }
        else if (e.Status == "s60") {
            if (e.Metadata.meta.code == 200) {
                // The result's android field acts as the switch: "Y" opens the form, any other
                // value shows the dim overlay.
                String visibility = e.Metadata.result.android;
                
                if (visibility == "Y") {
                    qrcomplete.text = e.Metadata.result.completed;
                    PlayerPrefs.SetString("register-qrcomplete", e.Metadata.result.completed);
                    
                    // Switching only when the saved flag differs keeps the panels and the
                    // analytics event to one change per state transition.
                    if (PlayerPrefs.GetString("register") == "N") {
                        PlayerPrefs.SetString("register", "Y");
                        CloseDimm();
                        OpenForm();
                        if (checkRegister) {
                            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_2, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_FORM);
                        }
                    }
                }
                else {
                    if (PlayerPrefs.GetString("register") == "Y") {
                        PlayerPrefs.SetString("register", "N");
                        OpenDimm();
                        CloseForm();
                        if (checkRegister) {
                            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_1, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_READY);
                        }
                    }
                    else {
                        CloseForm();
                    }

                    // The message is saved only when it changes, so Start can restore the latest
                    // text on the next launch.
                    if (dimmtext.text != e.Metadata.result.msg) {
                        PlayerPrefs.SetString("register-dimmtext", e.Metadata.result.msg);
                        dimmtext.text = e.Metadata.result.msg;
                    }
                }
            }
        }
    }

    IEnumerator GetQRTexture(string url) {
        using(UnityWebRequest www = UnityWebRequest.Get(url)) {

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
                Debug.Log(www.error);
            else
            {
                byte[] results = www.downloadHandler.data;
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(results);

                Rect rect = new Rect(0, 0, tex.width, tex.height);
                Sprite sp = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f));
                qrimage.sprite = sp;

                // Saving the file and setting the "qrimage" flag lets Start show the QR code
                // through LoadQRImage on the next launch.
                string saveFile = Application.persistentDataPath + "/qrimage.png";
                System.IO.File.WriteAllBytes(saveFile,results);     
                PlayerPrefs.SetString("qrimage", "Y");  
                // Raised only after a successful download, never on a network or HTTP error.
                ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("checkupdate", 0, true));
                
            }
        }
    }
    public void Regist() {
        if (!btnEnable) return;
        // Checks run in order; the first failure shows an alert and returns, so no request is
        // sent.
        if (firstname.text == String.Empty || surname.text == String.Empty) {
            share.ShowErrorAlert("Request Failed", "Incorret name, please insert your name correctly.");
            return;
        }
        
        // The passcode must be at least 8 characters long.
        if (passcode.text == String.Empty || passcode.text.Length < 8) {
            share.ShowErrorAlert("Request Failed", "Incorrect passcode, please check your passcode again. If the problem continues please contact our RSVP manager account.");
            return;
        }

        string passstring = passcode.text;
        // Any digit anywhere in the passcode rejects it; for example "abcdefg1" fails while
        // "abcdefgh" passes.
        Regex regex = new Regex("[0-9]");
        bool found = regex.IsMatch(passstring);

        if (found) {
            share.ShowErrorAlert("Request Failed", "Incorrect passcode, please check your passcode again. If the problem continues please contact our RSVP manager account.");
            return;
        }
        ClientManager.GetInstance.ServerAPI_G20(firstname.text, surname.text, passcode.text);
    }

    //Present View
    public override void SetViewState(float value) {
        // Maps the shared value to this view's visibility: 0 gives 1 (fully shown), 0.4 gives 0.6,
        // 1 gives 0, and anything above 1 also gives 0.
        float newvalue = value > 1 ? 0 : 1 - value;
        ChangeView(newvalue);
        
        // The 0.99 threshold treats a nearly finished transition as fully shown.
        btnEnable = newvalue >= 0.99f;
        if (newvalue >= 0.99f) {
            if (!checkRegister) {
                // Set before the request so this work runs once per showing, until a lower value
                // resets the flag.
                checkRegister = true;
                ClientManager.GetInstance.ServerAPI_S60();
                SendFirebaseMessage();
            }
        }
        else {
            checkRegister = false;
        }
    }

    /// <summary>
    /// Logs one event for the furthest stage reached: saved QR image first, then the open form,
    /// otherwise the not-yet-registered state.
    /// </summary>
    private void SendFirebaseMessage() {
        if (PlayerPrefs.GetString("qrimage") == "Y") {
            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_3, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_QR);
        }
        else if (PlayerPrefs.GetString("register") == "Y") {
            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_2, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_FORM);
        }
        else {
            UnpackFirebaseAnalytics.GetInstance.LogEvent(UnpackFirebaseAnalytics.ITEM_CATEGORY_REGISTER, UnpackFirebaseAnalytics.ITEM_ID_REGISTER_1, UnpackFirebaseAnalytics.ITEM_NAME_REGISTER_READY);
        }
    }
}
