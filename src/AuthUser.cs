/*
 * Sets up device identity and Firebase messaging once at start, persists across scene loads, and
 * runs the content-update flow. Start stores device info and a hashed id in PlayerPrefs, then a
 * coroutine waits for that id and a server token before asking ContentDownloader whether new
 * content exists. Dialog answers and the update button arrive as ContentUpdateEvent statuses,
 * which OnContentUpdateEventHandler routes to FromIOSMessage to start or restart a download. Each
 * finished file passes through DownloadCompleteCheck, which publishes progress through the same
 * event and through the static UpdateEnable, Updating and UpdatePercent fields that other scripts
 * read.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Security.Cryptography;
using System.Text;
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using System.Collections;
using System.Collections.Generic;

public class AuthUser : MonoBehaviour {
  /// <summary>
  /// Set when the content check answers "enable". It is cleared only after a download in which
  /// every file succeeds, and ARBtn shows its badge from it.
  /// </summary>
  public static bool UpdateEnable = false;
  /// <summary>
  /// True from the start of a download until its last file callback, and ARBtn ignores presses
  /// while it is set.
  /// </summary>
  public static bool Updating;
  /// <summary>
  /// Fraction from 0 to 1 of finished downloads, with failed files counted as finished.
  /// </summary>
  public static float UpdatePercent;
  /// <summary>
  /// Both counters are reset at each download start and compared in DownloadCompleteCheck.
  /// </summary>
  private int downloadCount;
  private int downloadSuccessCount;
  /// <summary>
  /// Set on pause so the resume branch in OnApplicationPause runs only after a real pause.
  /// </summary>
  private bool bPaused;

  private Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
  /// <summary>
  /// Firebase Messaging topic this install subscribes to; it is also sent to the server on
  /// registration.
  /// </summary>
  private string topic = "STAR_UNPK";
  protected virtual void Start() 
  {
    // Device info is written only when the key is missing, so later launches keep the stored
    // values. On a platform other than Android or iOS, "os" stays unset.
    if(!PlayerPrefs.HasKey("os")) {
      if(Application.platform == RuntimePlatform.Android) {
        PlayerPrefs.SetString("os", "Android");
      }
      else if(Application.platform == RuntimePlatform.IPhonePlayer) {
        PlayerPrefs.SetString("os", "iOS");
      }
    }

    if(!PlayerPrefs.HasKey("osVer")) {
      PlayerPrefs.SetString("osVer", GetPlatformVersion());
    }

    if(!PlayerPrefs.HasKey("model")) {
      PlayerPrefs.SetString("model", SystemInfo.deviceModel);
    }

    // The id is stored as a SHA-256 hex digest, not as the raw value. The callback runs later, so
    // "x-unpacked-uid" may still be missing when other code first reads it. A failed, empty or
    // zeroed id is the same on many devices, so a random id stands for this install instead.
    if (!PlayerPrefs.HasKey("x-unpacked-uid")) 
    {
      Application.RequestAdvertisingIdentifierAsync(
      (string advertisingId, bool trackingEnabled, string error) =>
      {
        if(!string.IsNullOrEmpty(error) || string.IsNullOrEmpty(advertisingId) || advertisingId.Trim('0', '-').Length == 0) {
          advertisingId = Guid.NewGuid().ToString();
        }
        string hashed_id = SHA256Hash(advertisingId);
        PlayerPrefs.SetString("x-unpacked-uid", hashed_id);
      });
    }

    ClientManager.GetInstance.Init();
    ContentDownloader.GetInstance.Init();

    UnpackFirebaseAnalytics.GetInstance.Init();

    // 씬 이동시 파괴되지 않게하기
    DontDestroyOnLoad(this);

    // The continuation may run off Unity's main thread. If the status is not Available, no message
    // or token handlers are registered at all.
    Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
      dependencyStatus = task.Result;
      if (dependencyStatus == Firebase.DependencyStatus.Available) {
        InitializeFirebase();
      }
    });

    // The coroutine starts only after the managers are initialized, and it delays the first
    // content check until the ids exist.
    ContentUpdateEvent.ContentUpdateEventHandler += OnContentUpdateEventHandler;
    StartCoroutine(DownLoadAssetsWait());
  }

  private void CheckContents()
  {
    // Once an update is known, further checks are skipped until a fully successful download clears
    // the flag.
    if(UpdateEnable == true) { return; }
    ContentDownloader.GetInstance.DownloadContentCheck(download => 
    {
      // Only "enable" changes anything; "disable" and any other answer leave the state as it is.
      if(download == "enable") {
        UpdateEnable = true;
        ShowUpdateAlert();
      }
      else if(download == "disable") {

      }
    });
  }

  /// <summary>
  /// Only the four dialog answers are passed on to FromIOSMessage. "checkupdate" runs the content
  /// check again.
  /// </summary>
  protected virtual void OnContentUpdateEventHandler(object sender, ContentUpdateEventArgs e)
  {
    if(e.Status == "callupdatepopup") {
      ShowUpdateAlert();
    }
    else if(e.Status == "checkupdate") {
      CheckContents();
    }
    else if(e.Status == "update_yes" || e.Status == "update_no" ||
    e.Status == "update_fail_yes" || e.Status == "update_fail_no"){
      FromIOSMessage(e.Status);
    }
  } 

  /// <summary>
  /// Polls every 0.05 s until both the uid and the server token are stored, then checks the
  /// contents. It never finishes if either one is never written.
  /// </summary>
  IEnumerator DownLoadAssetsWait()
  {
    while (!PlayerPrefs.HasKey("x-unpacked-uid"))
    {
      yield return new WaitForSeconds(0.05f);
    }
    
    while (!PlayerPrefs.HasKey("x-unpacked-token"))
    {
      yield return new WaitForSeconds(0.05f);
    }
    CheckContents();
  }

  public void ShowUpdateAlert()
  {
    // The default texts are replaced by any text stored under these PlayerPrefs keys.
    string title = "Your AR contents has arrived";
    string message = "An application update is required to experience new AR content. Wi-Fi connection is recommended when updating the application. Do you want to proceed with the update?";
    if(PlayerPrefs.HasKey("update-available-title")) { title = PlayerPrefs.GetString("update-available-title"); }
    if(PlayerPrefs.HasKey("update-available")) { message = PlayerPrefs.GetString("update-available"); }

    // Builds a native Android AlertDialog through JNI, so this only works on Android. Dialog work
    // has to run on the activity's UI thread, which is why it goes through runOnUiThread.
    AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
    activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
      AndroidJavaObject alertDialogBuilder = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
      alertDialogBuilder.Call<AndroidJavaObject>("setTitle", title);
      alertDialogBuilder.Call<AndroidJavaObject>("setMessage", message);
      // The dialog cannot be dismissed without choosing YES or NO.
      alertDialogBuilder.Call<AndroidJavaObject>("setCancelable", false);
      alertDialogBuilder.Call<AndroidJavaObject>("setPositiveButton", "YES", new ContentUpdatePositiveButtonListener(this));
      alertDialogBuilder.Call<AndroidJavaObject>("setNegativeButton", "NO", new ContentUpdateNegativeButtonListener(this));

      AndroidJavaObject dialog = alertDialogBuilder.Call<AndroidJavaObject>("create");
      dialog.Call("show");
    }));
  }

  public void ShowUpdateFailAlert()
  {
    string title = "AR content update failed";
    string message = "AR content update failed. Do you want to retry the update?";
    if(PlayerPrefs.HasKey("download-error-title")) { title = PlayerPrefs.GetString("download-error-title"); }
    if(PlayerPrefs.HasKey("download-error")) { message = PlayerPrefs.GetString("download-error"); }

    // Same native dialog as ShowUpdateAlert, but its buttons answer with the failure statuses, so
    // YES retries the download.
    AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
    activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
      AndroidJavaObject alertDialogBuilder = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
      alertDialogBuilder.Call<AndroidJavaObject>("setTitle", title);
      alertDialogBuilder.Call<AndroidJavaObject>("setMessage", message);
      alertDialogBuilder.Call<AndroidJavaObject>("setCancelable", false);
      alertDialogBuilder.Call<AndroidJavaObject>("setPositiveButton", "YES", new ContentUpdateFailPositiveButtonListener(this));
      alertDialogBuilder.Call<AndroidJavaObject>("setNegativeButton", "NO", new ContentUpdateFailNegativeButtonListener(this));

      AndroidJavaObject dialog = alertDialogBuilder.Call<AndroidJavaObject>("create");
      dialog.Call("show");
    }));
  }

  /// <summary>
  /// Java proxy for OnClickListener. The click is sent as a status through ContentUpdateEvent
  /// rather than by calling AuthUser directly.
  /// </summary>
  class ContentUpdatePositiveButtonListener : AndroidJavaProxy {
    AuthUser mDialog;
    public ContentUpdatePositiveButtonListener(AuthUser d) : base("android.content.DialogInterface$OnClickListener")
    {
      mDialog = d;
    }
    public void onClick(AndroidJavaObject obj, int value)
    {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("update_yes", 0, true));
    }
  }

  /// <summary>
  /// Sends "update_no", which FromIOSMessage treats as doing nothing.
  /// </summary>
  class ContentUpdateNegativeButtonListener : AndroidJavaProxy {
    AuthUser mDialog;
    public ContentUpdateNegativeButtonListener(AuthUser d) : base("android.content.DialogInterface$OnClickListener")
    {
      mDialog = d;
    }
    public void onClick(AndroidJavaObject obj, int value)
    {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("update_no", 0, true));
    }
  }

  /// <summary>
  /// Sends "update_fail_yes", which leads to RestartDownloadAssetBundleData.
  /// </summary>
  class ContentUpdateFailPositiveButtonListener : AndroidJavaProxy {
    AuthUser mDialog;
    public ContentUpdateFailPositiveButtonListener(AuthUser d) : base("android.content.DialogInterface$OnClickListener")
    {
      mDialog = d;
    }
    public void onClick(AndroidJavaObject obj, int value)
    {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("update_fail_yes", 0, true));
    }
  }

  /// <summary>
  /// Sends "update_fail_no", which ends the flow without a retry.
  /// </summary>
  class ContentUpdateFailNegativeButtonListener : AndroidJavaProxy {
    AuthUser mDialog;
    public ContentUpdateFailNegativeButtonListener(AuthUser d) : base("android.content.DialogInterface$OnClickListener")
    {
      mDialog = d;
    }
    public void onClick(AndroidJavaObject obj, int value)
    {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("update_fail_no", 0, true));
    }
  }

  /// <summary>
  /// Returns the last space-separated word of the OS string, e.g. text ending in "OS 12.1" gives
  /// "12.1". An empty string gives an empty result.
  /// </summary>
  public string GetPlatformVersion()
  {
    string os = SystemInfo.operatingSystem;
    string[] tempArray = os.Split();
    return tempArray[tempArray.Length-1];
  }

  public void FirebaseAnalytics(string itemCategory, string itemId, string itemName)
  {
    Firebase.Analytics.FirebaseAnalytics.LogEvent(
      Firebase.Analytics.FirebaseAnalytics.EventSelectContent,
      new Parameter(
      Firebase.Analytics.FirebaseAnalytics.ParameterItemCategory, itemCategory),
      new Parameter(
      Firebase.Analytics.FirebaseAnalytics.ParameterItemId, itemId),
      new Parameter(
      Firebase.Analytics.FirebaseAnalytics.ParameterItemName, itemName)
    );
  }

  /// <summary>
  /// Runs only from the dependency-check continuation in Start.
  /// </summary>
  private void InitializeFirebase()
  {
    Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
    Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
    Firebase.Messaging.FirebaseMessaging.Subscribe(topic);
    Debug.Log("Firebase Messaging Initialized");
  }

  /// <summary>
  /// Only logs the message's notification, sender, link and data; it changes no state.
  /// </summary>
  public virtual void OnMessageReceived(object sender, MessageReceivedEventArgs e)
  {
    Debug.Log("Received a new message");
    var notification = e.Message.Notification;
    if (notification != null) {
      Debug.Log("title: " + notification.Title);
      Debug.Log("body: " + notification.Body);
    }
    if (e.Message.From.Length > 0)
      Debug.Log("from: " + e.Message.From);
    if (e.Message.Link != null) {
      Debug.Log("link: " + e.Message.Link.ToString());
    }
    if (e.Message.Data.Count > 0) {
      Debug.Log("data:");
      foreach (System.Collections.Generic.KeyValuePair<string, string> iter in
        e.Message.Data) {
        Debug.Log("  " + iter.Key + ": " + iter.Value);
      }
    }
  }

  /// <summary>
  /// The token is always stored under "push-token", but the server registration runs only while
  /// "x-unpacked-token" is absent. If the advertising-id callback has not run yet, GetString
  /// returns an empty uid.
  /// </summary>
  public virtual void OnTokenReceived(object sender, TokenReceivedEventArgs token)
  {
    var pt = token.Token;
    PlayerPrefs.SetString("push-token", pt);
    if(!PlayerPrefs.HasKey("x-unpacked-token")) {
      ClientManager.GetInstance.ServerAPI_A10(PlayerPrefs.GetString("x-unpacked-uid"), PlayerPrefs.GetString("os"), PlayerPrefs.GetString("osVer"), PlayerPrefs.GetString("model"), topic, pt);
    }
  }

  private void Update()
  {
    // Editor-only shortcut: the Up arrow starts a download as if YES had been chosen.
    if(Input.GetKeyDown(KeyCode.UpArrow) && Application.isEditor)
    {
      FromIOSMessage("update_yes");
    }
  }

  public void OnDestroy() {
    Firebase.Messaging.FirebaseMessaging.MessageReceived -= OnMessageReceived;
    Firebase.Messaging.FirebaseMessaging.TokenReceived -= OnTokenReceived;
  }

  /// <summary>
  /// Returns 64 lowercase hex characters, two for each byte of the 32-byte digest. Encoding.ASCII
  /// turns any non-ASCII character into '?' before hashing.
  /// </summary>
  public string SHA256Hash(string data)
  {
    var sha256 = new SHA256Managed();
    byte[] hashValue = sha256.ComputeHash(Encoding.ASCII.GetBytes(data));

    StringBuilder hashedString = new StringBuilder();
    foreach (byte b in hashValue)
    {
      hashedString.AppendFormat("{0:x2}", b);
    }

    return hashedString.ToString();
  }

  /// <summary>
  /// YES starts a fresh download and the retry YES restarts one. Both NO answers and any unknown
  /// string do nothing.
  /// </summary>
  private void FromIOSMessage(string str)
  {
    switch (str)
    {
      case "update_yes":
        DownloadAssetBundleData();
        break;
      case "update_no":
        break;
      case "update_fail_yes":
        RestartDownloadAssetBundleData();
        break;
      case "update_fail_no":
        break;
      default:
      break;
    }
  }

  /// <summary>
  /// When the app resumes after a pause, this refreshes the same server data that ARBtn refreshes
  /// before loading the AR scene.
  /// </summary>
  void OnApplicationPause(bool pause)
  {
    if (pause)
    {
        bPaused = true;
    }
    else
    {
        if (bPaused)
        {
            bPaused = false;
            ContentDownloader.GetInstance.CheckEncodeEmail();
            ClientManager.GetInstance.ServerAPI_TIMETABLE();
            if(PlayerPrefs.HasKey("qrimage") && PlayerPrefs.GetString("qrimage") == "Y") {
              ClientManager.GetInstance.ServerAPI_TIMETABLE();
              ClientManager.GetInstance.ServerAPI_CAMERA();
            }
        }
    }
  }

  /// <summary>
  /// Counters are reset and Updating is set before the download starts, and "startupdate" opens the
  /// progress popup. The success and failure callbacks both feed DownloadCompleteCheck, which
  /// expects one call per file.
  /// </summary>
  public void DownloadAssetBundleData()
  {
    downloadCount = 0;
    downloadSuccessCount = 0;
    Updating = true;
    ClientManager.GetInstance.ServerAPI_TIMETABLE();
    ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("startupdate", 0, true));
    ContentDownloader.GetInstance.StartDownLoad(new System.Action<string, string>((filename, filepath) => 
    { 
      DownloadCompleteCheck(true);
    }), fail => 
    { 
      DownloadCompleteCheck(false);
    });
  }

  /// <summary>
  /// Same as DownloadAssetBundleData, but it calls RestartDownLoad and sends no timetable request.
  /// </summary>
  public void RestartDownloadAssetBundleData()
  {
    downloadCount = 0;
    downloadSuccessCount = 0;
    Updating = true;
    ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("startupdate", 0, true));
    ContentDownloader.GetInstance.RestartDownLoad(new System.Action<string, string>((filename, filepath) => 
    { 
      DownloadCompleteCheck(true);
    }), fail => 
    { 
      DownloadCompleteCheck(false);
    });
  }

  /// <summary>
  /// With DownloadMaxNumber 4, the third callback gives progress 0.75 and sends "onupdate". On the
  /// fourth, Updating is cleared. If all 4 succeeded, UpdateEnable is cleared and "endupdate" is
  /// sent with true; with 3 successes it is sent with false and the retry dialog opens.
  /// </summary>
  private void DownloadCompleteCheck(bool success)
  {
    downloadCount += 1;
    if(success) {downloadSuccessCount += 1;}

    float progress = (float)downloadCount / ContentDownloader.DownloadMaxNumber;
    UpdatePercent = progress;
    // Completion needs exactly DownloadMaxNumber callbacks, so fewer leave Updating set to true.
    if(downloadCount == ContentDownloader.DownloadMaxNumber) {
      Updating = false;

      if(downloadCount == downloadSuccessCount) {
        UpdateEnable = false;
        ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("endupdate", progress, true));
      }
      else {
        ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("endupdate", progress, false));
        ShowUpdateFailAlert();
      }
    }
    else {
      ContentUpdateEvent.Instance.ContentUpdateEventTrigger(new ContentUpdateEventArgs("onupdate", progress, true));
    }
  }
}
