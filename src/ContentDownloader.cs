using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using com.google.zxing;
using com.google.zxing.qrcode;
using System.Net;
using System.Net.Sockets;
using Firebase.Analytics;

/// <summary>
/// A MonoBehaviour singleton: GetInstance creates it on demand, and Init must be called once
/// afterwards to hook server events and start the timetable loop.
/// </summary>
public class ContentDownloader : MonoBehaviour
{
    /// <summary>
    /// Set lazily by GetInstance. It is never cleared here, so later calls reuse the same
    /// component.
    /// </summary>
    private static ContentDownloader _instance;
    private Action<string, string> onSuccess;
    private Action<string> onFail;
    private Action<string> onDownloadCheck;

    /// <summary>
    /// Relative paths of marker files that CheckSetUp copies, in pairs, from streaming assets into
    /// persistentDataPath when the app runs from an .obb.
    /// </summary>
    private string[] paths = new string[]
    {
             "QCAR/invitation-marker.dat","QCAR/invitation-marker.xml",
            "QCAR/lanyard-marker.dat","QCAR/lanyard-marker.xml",
            "QCAR/wifi-marker.dat","QCAR/wifi-marker.xml",
            "QCAR/unveil-marker.dat","QCAR/unveil-marker.xml"
    };

    /// <summary>
    /// If no instance exists yet, a new GameObject carrying this component is created, so the first
    /// call also sets up the object. Init is not called here.
    /// </summary>
    public static ContentDownloader GetInstance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("ContentDownloader");
                _instance = go.AddComponent<ContentDownloader>();
            }
            return _instance;
        }
    }

    DateTime testNow = Convert.ToDateTime("2018-02-25T15:00:00+0100").ToUniversalTime();

    /// <summary>
    /// Network time minus device time, filled by CheckTimeSpan. SetNowTimeTable and
    /// NoCheckInTimeTable add it to DateTime.UtcNow.
    /// </summary>
    public TimeSpan ntcTimeSpan = new TimeSpan();
    public DateTime wifiTime;
    public DateTime unveilTime;
    public DateTime lanyardTime;
    public DateTime endTime;
    /// <summary>
    /// Phase flags rewritten by SetNowTimeTable and NoCheckInTimeTable on every 0.1 s tick. Readers
    /// therefore see values at most one tick old.
    /// </summary>
    public static bool isWifi = false;
    public static bool isUnveil = false;
    public static bool isLanyard = false;
    public static bool isAutoStartEnd = false;
    public static bool isNorlenorUnveil = false;

    /// <summary>
    /// The order matters. The event handler must be attached before any server call whose reply it
    /// should see, and CheckEncodeEmail may itself make such a call (ServerAPI_G70). Calling Init
    /// twice would attach the handler twice and run two tick loops.
    /// </summary>
    public void Init()
    {        
        DontDestroyOnLoad(this);
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
        StartCoroutine(TimeTableCheckTick());
        CheckEncodeEmail();
        SetDefaultAsset();
    }

    public void CheckTimeSpan()
    {
        var ntc = GetNetworkTime();
        var utc = DateTime.UtcNow;
        // This is the network clock minus the device clock. It stays zero until this method runs,
        // and the timetable adds it to UtcNow to read network time.
        ntcTimeSpan = ntc - utc;
    }

    /// <summary>
    /// Static mirrors of the PlayerPrefs path and version for each content item.
    /// SetFilePathAndVersion fills them; it is called when a file is downloaded, when a default is
    /// copied, or when a version check finds the stored file current.
    /// </summary>
    public static string InvitationPath = string.Empty;
    public static string InvitationVersion = string.Empty;
    public static string WifiPath = string.Empty;
    public static string WifiVersion = string.Empty;
    public static string UnveilPath = string.Empty;
    public static string UnveilVersion = string.Empty;
    public static string LanyardPath = string.Empty;
    public static string LanyardVersion = string.Empty;

    public static string InvitationMarkerDatPath = string.Empty;
    public static string InvitationMarkerDatVersion = string.Empty;
    public static string InvitationMarkerXmlPath = string.Empty;
    public static string InvitationMarkerXmlVersion = string.Empty;
    public static string WifiMarkerDatPath = string.Empty;
    public static string WifiMarkerDatVersion = string.Empty;
    public static string WifiMarkerXmlPath = string.Empty;
    public static string WifiMarkerXmlVersion = string.Empty;
    public static string UnveilMarkerDatPath = string.Empty;
    public static string UnveilMarkerDatVersion = string.Empty;
    public static string UnveilMarkerXmlPath = string.Empty;
    public static string UnveilMarkerXmlVersion = string.Empty;
    public static string LanyardMarkerDatPath = string.Empty;
    public static string LanyardMarkerDatVersion = string.Empty;
    public static string LanyardMarkerXmlPath = string.Empty;
    public static string LanyardMarkerXmlVersion = string.Empty;

    public static string InvitationVideo0Path = string.Empty;
    public static string InvitationVideo0Version = string.Empty;
    public static string InvitationVideo1Path = string.Empty;
    public static string InvitationVideo1Version = string.Empty;
    public static string UnveilVideo0Path = string.Empty;
    public static string UnveilVideo0Version = string.Empty;
    public static string UnveilVideo1Path = string.Empty;
    public static string UnveilVideo1Version = string.Empty;
    public static string UnveilVideo2Path = string.Empty;
    public static string UnveilVideo2Version = string.Empty;

    /// <summary>
    /// Starts true, so the invitation phase is assumed until a timetable check says otherwise.
    /// </summary>
    public static bool isInvitation = true;

    /// <summary>
    /// Builds the same file id that SetFilePathAndVersion and DownLoadFile use as a PlayerPrefs
    /// prefix, then reads "&lt;id&gt;-version-native-path". For example, ("wifi", "xml") reads
    /// "wifi-marker.xml-version-native-path". An unknown type leaves the bare bundle name, and a
    /// missing key returns an empty string.
    /// </summary>
    public string GetBundlePath(string bundlename, string type = "", int videoindex = 0)
    {
        string id = bundlename;
        // Index 0 adds no suffix for invitation only, so ("invitation", "video", 0) looks up
        // "invitation.mp4", index 1 "invitation-1.mp4", and ("unveil", "video", 0) "unveil-0.mp4".
        string videoSuffix = (videoindex == 0 && bundlename == "invitation") ? string.Empty : "-" + videoindex;
        switch (type)
        {
            case "dat": id += "-marker.dat"; break;
            case "xml": id += "-marker.xml"; break;
            case "video": id = id + videoSuffix + ".mp4"; break;
        }

        return PlayerPrefs.GetString(id + "-version-native-path");
    }

    /// <summary>
    /// Mirrors GetBundlePath but reads "&lt;id&gt;-version", the version string stored when the
    /// file was written. An item never stored gives an empty string.
    /// </summary>
    public string GetBundleVersion(string bundlename, string type = "", int videoindex = 0)
    {
        string id = bundlename;
        string videoSuffix = (videoindex == 0 && bundlename == "invitation") ? string.Empty : "-" + videoindex;
        switch (type)
        {
            case "dat": id += "-marker.dat"; break;
            case "xml": id += "-marker.xml"; break;
            case "video": id = id + videoSuffix + ".mp4"; break;
        }

        return PlayerPrefs.GetString(id + "-version");
    }

    /// <summary>
    /// Number of items queued for the current download run, set just before DownLoadAssets starts.
    /// </summary>
    public static int DownloadMaxNumber = 0;

    /// <summary>
    /// Five parallel lists, one entry per queued file at the same index. CheckStringAndAdd appends
    /// to all five together, and DownLoadAssets reads them by a shared index, so they must stay the
    /// same length.
    /// </summary>
    List<bool> isasset;
    List<string> urllist;
    List<string> md5list;
    List<string> names;
    List<bool> isvideo;

    bool obbisok = false;
    /// <summary>
    /// The last asset metadata received from the server. RestartDownLoad rebuilds the queue from
    /// it, so it must have been set by ContentUpdateProcess first.
    /// </summary>
    ResultContent metadatacontentlocal;

    /// <summary>
    /// Copies the bundled invitation and wifi bundles, their manifests, and the invitation video
    /// out of the APK into persistentDataPath. This gives the app usable content before any server
    /// download. A bundle is copied when its version key is missing or still reads "1.0.0"; the
    /// video is copied only when its key is missing.
    /// </summary>
    private void SetDefaultAsset()
    {
        string key = "invitation-version";
        string key3 = "wifi-version";
        string url = string.Empty;
        string url2 = string.Empty;
        string path2 = string.Empty;
        // Recorded as the stored version after a default copy. Because it is not "1.0.0", the copy
        // is not repeated on later launches.
        string version = "1.0.1";
        string version3 = "1.0.1";

        string filepath = string.Empty;
        string folderpath = string.Empty;
        string folderpath2 = string.Empty;

        //default video
        string keyvideo = "invitation.mp4-version";
        string versionvideo = "1.0.0";
        string urlvideo = string.Empty;
        string filepathvideo = Application.persistentDataPath + "/video/invitation.mp4";
        string folderpathvideo = Application.persistentDataPath + "/video";

        url = "jar:file://" + Application.dataPath + "!/assets/invitation/android/invitation";
        url2 = "jar:file://" + Application.dataPath + "!/assets/wifi/android/wifi";
        filepath = Application.persistentDataPath + "/invitation/android/invitation";
        path2 = Application.persistentDataPath + "/wifi/android/wifi";
        folderpath = Application.persistentDataPath + "/invitation/android";
        folderpath2 = Application.persistentDataPath + "/wifi/android";
        urlvideo = "jar:file://" + Application.dataPath + "!/assets/video/invitation.mp4";

        string urlmani = url + ".manifest";
        string filepathmani = filepath + ".manifest";

        string urlmani2 = url2 + ".manifest";
        string filepathmani2 = path2 + ".manifest";

        // The folder is created only on the missing-key path. On the "1.0.0" path it is expected
        // to exist from the earlier copy.
        if (!PlayerPrefs.HasKey(key))
        {
            if (!Directory.Exists(folderpath))
            {
                Directory.CreateDirectory(folderpath);
            }
            StartCoroutine(DownloadDefaultAsset(url, filepath, key, version, "invitation"));
            StartCoroutine(DownloadManifest(urlmani, filepathmani));
        }
        else
        {
            if (PlayerPrefs.GetString(key) == "1.0.0")
            {
                StartCoroutine(DownloadDefaultAsset(url, filepath, key, version, "invitation"));
                StartCoroutine(DownloadManifest(urlmani, filepathmani));
            }
        }

        if (!PlayerPrefs.HasKey(key3))
        {
            if (!Directory.Exists(folderpath2))
            {
                Directory.CreateDirectory(folderpath2);
            }
            StartCoroutine(DownloadDefaultAsset(url2, path2, key3, version3, "wifi"));
            StartCoroutine(DownloadManifest(urlmani2, filepathmani2));
        }
        else
        {
            if (PlayerPrefs.GetString(key3) == "1.0.0")
            {
                StartCoroutine(DownloadDefaultAsset(url2, path2, key3, version3, "wifi"));
                StartCoroutine(DownloadManifest(urlmani2, filepathmani2));
            }
        }

        // The video key is only checked for absence, so an existing video entry of any version is
        // never replaced from the APK.
        if (!PlayerPrefs.HasKey(keyvideo))
        {
            if (!Directory.Exists(folderpathvideo))
            {
                Directory.CreateDirectory(folderpathvideo);
            }
            StartCoroutine(DownloadDefaultAsset(urlvideo, filepathvideo, keyvideo, versionvideo, "invitation.mp4"));
        }
    }

    /// <summary>
    /// Copies one file from url to filepath. On a network or HTTP error it only logs, and no
    /// PlayerPrefs key is written, so the next launch tries again.
    /// </summary>
    IEnumerator DownloadDefaultAsset(string url, string filepath, string keyname, string version, string bundlename)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                Debug.Log("fail : " + keyname);
            }
            else
            {
                byte[] results = www.downloadHandler.data;
                File.WriteAllBytes(filepath, results);

                Debug.Log("success : " + keyname);

                // Writes the same keys that DownloadAndCheckMD5 writes, so CheckFileVersion and
                // GetBundlePath treat the copied default like a downloaded file of that version.
                PlayerPrefs.SetString(keyname, version);
                PlayerPrefs.SetString(keyname + "-native-path", filepath);
                SetFilePathAndVersion(bundlename, filepath, version);

                while (!File.Exists(filepath))
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
    }


    /// <summary>
    /// Obtains the encoded email in one of two ways. If none is stored and a QR image was saved
    /// ("qrimage" == "Y"), it decodes the email from that image. If one is stored, it asks the
    /// server for the user check (ServerAPI_G70), but only near the stored event day and until a
    /// "Y" answer is recorded.
    /// </summary>
    public void CheckEncodeEmail()
    {
        if (!PlayerPrefs.HasKey("encodedEmail"))
        {
            if (PlayerPrefs.HasKey("qrimage") && PlayerPrefs.GetString("qrimage") == "Y")
            {
                StartCoroutine(QRCodeToEncodeEmail());
            }
        }
        else
        {
            DateTime now = DateTime.UtcNow;
            var ddayUTC = PlayerPrefs.GetString("dday_time");
            var ddayTZ = Util.OlsonTimeZoneToTimeZoneInfo(PlayerPrefs.GetString("dday_timezone"));
            var ddayiso = ddayUTC + ddayTZ;
            DateTime ddayTime = DateTime.Parse(ddayiso);
            DateTime _end = ddayTime.ToUniversalTime();

            // The event day is built from the stored time string plus the converted time zone,
            // parsed, and compared in UTC.
            var _span = now - _end;
            var _spanDays = Math.Abs(_span.Days);

            // TimeSpan.Days truncates toward zero, so any gap under 24 hours before or after gives
            // 0. For example, 23 h 59 min either side passes, and 24 h 1 min gives 1 and skips the
            // call.
            if (_spanDays < 1)
            {
                if (!PlayerPrefs.HasKey("userCheck"))
                {
                    ClientManager.GetInstance.ServerAPI_G70(PlayerPrefs.GetString("encodedEmail"));
                }
                else
                {
                    if (PlayerPrefs.GetString("userCheck") != "Y")
                    {
                        ClientManager.GetInstance.ServerAPI_G70(PlayerPrefs.GetString("encodedEmail"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the callback, then requests asset metadata. The answer comes back through
    /// OnServerAPIEventHandler into ContentUpdateProcess, which calls downloadCheck with "enable"
    /// or "disable". A non-200 reply never calls it.
    /// </summary>
    public void DownloadContentCheck(Action<string> downloadCheck)
    {
        onDownloadCheck = downloadCheck;
        ClientManager.GetInstance.ServerAPI_ASSETBUNDLE();
    }

    /// <summary>
    /// Queues one file only when its URL is non-empty and CheckFileVersion says the stored version
    /// differs or is absent. An empty URL is silently skipped.
    /// </summary>
    void CheckStringAndAdd(string url, string md5, bool isAssetbool, string assetname, List<bool> isasset, List<string> urllist, List<string> md5list, List<string> names, List<bool> isvideo, bool isvideobool)
    {
        if (url != string.Empty)
        {
            if (CheckFileVersion(url))
            {
                urllist.Add(url);
                md5list.Add(md5);
                isasset.Add(isAssetbool);
                names.Add(assetname);
                isvideo.Add(isvideobool);
            }
        }
    }

    /// <summary>
    /// Reads the version and file name from the last two URL segments. For a URL ending in
    /// /a/b/1.0.2/wifi, the version is "1.0.2" and the key is "wifi-version". It returns true when
    /// a download is needed.
    /// </summary>
    bool CheckFileVersion(string url)
    {
        string[] contentCtx = url.Split('/');
        string fileversion = contentCtx[contentCtx.Length - 2];
        string filename = contentCtx[contentCtx.Length - 1];
        string keyname = contentCtx[contentCtx.Length - 1] + "-version";
        if (!PlayerPrefs.HasKey(keyname))
        {
            return true;
        }
        else
        {
            // When the version matches, the stored path is published through
            // SetFilePathAndVersion. A check-only pass therefore still fills the static fields for
            // files that are already current.
            if (fileversion == PlayerPrefs.GetString(keyname))
            {
                string assetpath = PlayerPrefs.GetString(keyname + "-native-path");
                SetFilePathAndVersion(filename, assetpath, fileversion);
                return false;
            }
            else
            {
                return true;
            }
        }
    }


    /// <summary>
    /// Rebuilds the download queue from fresh server metadata and tells the caller whether anything
    /// needs fetching. It does not start downloads; StartDownLoad uses the lists built here.
    /// </summary>
    void ContentUpdateProcess(ResultContent metadatacontent)
    {
        metadatacontentlocal = metadatacontent;

        isasset = new List<bool>();
        urllist = new List<string>();
        md5list = new List<string>();
        names = new List<string>();
        isvideo = new List<bool>();

        // Wifi and unveil content, including the unveil videos, is queued only for users with a
        // stored QR image. Invitation and lanyard content is queued for everyone.
        bool hasQrImage = false;

        if (PlayerPrefs.HasKey("qrimage") && PlayerPrefs.GetString("qrimage") == "Y")
        {
            hasQrImage = true;
        }
               

        CheckStringAndAdd(metadatacontent.invitation.android_url, metadatacontent.invitation.android_md5, true, "invitation", isasset, urllist, md5list, names, isvideo, false);

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontent.wifi.android_url, metadatacontent.wifi.android_md5, true, "wifi", isasset, urllist, md5list, names, isvideo, false);
        }

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontent.unveil.android_url, metadatacontent.unveil.android_md5, true, "unveil", isasset, urllist, md5list, names, isvideo, false);
        }

        CheckStringAndAdd(metadatacontent.lanyard.android_url, metadatacontent.lanyard.android_md5, true, "lanyard", isasset, urllist, md5list, names, isvideo, false);

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontent.wifi.marker_dat_url, metadatacontent.wifi.marker_dat_md5, false, "wifi-marker.dat", isasset, urllist, md5list, names, isvideo, false);
            CheckStringAndAdd(metadatacontent.wifi.marker_xml_url, metadatacontent.wifi.marker_xml_md5, false, "wifi-marker.xml", isasset, urllist, md5list, names, isvideo, false);
        }

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontent.unveil.marker_dat_url, metadatacontent.unveil.marker_dat_md5, false, "unveil-marker.dat", isasset, urllist, md5list, names, isvideo, false);
            CheckStringAndAdd(metadatacontent.unveil.marker_xml_url, metadatacontent.unveil.marker_xml_md5, false, "unveil-marker.xml", isasset, urllist, md5list, names, isvideo, false);
        }


        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontent.unveil.video_0_url, metadatacontent.unveil.video_0_md5, false, "unveil-0.mp4", isasset, urllist, md5list, names, isvideo, true);
            CheckStringAndAdd(metadatacontent.unveil.video_1_url, metadatacontent.unveil.video_1_md5, false, "unveil-1.mp4", isasset, urllist, md5list, names, isvideo, true);
            CheckStringAndAdd(metadatacontent.unveil.video_2_url, metadatacontent.unveil.video_2_md5, false, "unveil-2.mp4", isasset, urllist, md5list, names, isvideo, true);
        }

        CheckStringAndAdd(metadatacontent.invitation.marker_dat_url, metadatacontent.invitation.marker_dat_md5, false, "invitation-marker.dat", isasset, urllist, md5list, names, isvideo, false);
        CheckStringAndAdd(metadatacontent.invitation.marker_xml_url, metadatacontent.invitation.marker_xml_md5, false, "invitation-marker.xml", isasset, urllist, md5list, names, isvideo, false);

        CheckStringAndAdd(metadatacontent.lanyard.marker_dat_url, metadatacontent.lanyard.marker_dat_md5, false, "lanyard-marker.dat", isasset, urllist, md5list, names, isvideo, false);
        CheckStringAndAdd(metadatacontent.lanyard.marker_xml_url, metadatacontent.lanyard.marker_xml_md5, false, "lanyard-marker.xml", isasset, urllist, md5list, names, isvideo, false);



        CheckStringAndAdd(metadatacontent.invitation.video_0_url, metadatacontent.invitation.video_0_md5, false, "invitation.mp4", isasset, urllist, md5list, names, isvideo, true);
        CheckStringAndAdd(metadatacontent.invitation.video_1_url, metadatacontent.invitation.video_1_md5, false, "invitation-1.mp4", isasset, urllist, md5list, names, isvideo, true);

        // "enable" means at least one file is out of date. No callback happens if onDownloadCheck
        // was never set, and the call would then throw.
        if (isasset.Count > 0)
        {
            onDownloadCheck("enable");
        }
        else
        {
            onDownloadCheck("disable");
        }
    } 


    /// <summary>
    /// Rebuilds the queue from metadatacontentlocal with the same rules as ContentUpdateProcess.
    /// This matters when the QR image state has changed since the last check, or when some files
    /// were finished by a previous run. Unlike StartDownLoad, it starts nothing when the queue is
    /// empty.
    /// </summary>
    public void RestartDownLoad(Action<string, string> successCallback, Action<string> failCallback)
    {
        onSuccess = successCallback;
        onFail = failCallback;

        isasset = new List<bool>();
        urllist = new List<string>();
        md5list = new List<string>();
        names = new List<string>();
        isvideo = new List<bool>();

        bool hasQrImage = false;

        if (PlayerPrefs.HasKey("qrimage") && PlayerPrefs.GetString("qrimage") == "Y")
        {
            hasQrImage = true;
        }

        CheckStringAndAdd(metadatacontentlocal.invitation.android_url, metadatacontentlocal.invitation.android_md5, true, "invitation", isasset, urllist, md5list, names, isvideo, false);

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontentlocal.wifi.android_url, metadatacontentlocal.wifi.android_md5, true, "wifi", isasset, urllist, md5list, names, isvideo, false);
        }

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontentlocal.unveil.android_url, metadatacontentlocal.unveil.android_md5, true, "unveil", isasset, urllist, md5list, names, isvideo, false);
        }

        CheckStringAndAdd(metadatacontentlocal.lanyard.android_url, metadatacontentlocal.lanyard.android_md5, true, "lanyard", isasset, urllist, md5list, names, isvideo, false);
        

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontentlocal.wifi.marker_dat_url, metadatacontentlocal.wifi.marker_dat_md5, false, "wifi-marker.dat", isasset, urllist, md5list, names, isvideo, false);
            CheckStringAndAdd(metadatacontentlocal.wifi.marker_xml_url, metadatacontentlocal.wifi.marker_xml_md5, false, "wifi-marker.xml", isasset, urllist, md5list, names, isvideo, false);
        }       

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontentlocal.unveil.marker_dat_url, metadatacontentlocal.unveil.marker_dat_md5, false, "unveil-marker.dat", isasset, urllist, md5list, names, isvideo, false);
            CheckStringAndAdd(metadatacontentlocal.unveil.marker_xml_url, metadatacontentlocal.unveil.marker_xml_md5, false, "unveil-marker.xml", isasset, urllist, md5list, names, isvideo, false);
        }        

        if (hasQrImage)
        {
            CheckStringAndAdd(metadatacontentlocal.unveil.video_0_url, metadatacontentlocal.unveil.video_0_md5, false, "unveil-0.mp4", isasset, urllist, md5list, names, isvideo, true);
            CheckStringAndAdd(metadatacontentlocal.unveil.video_1_url, metadatacontentlocal.unveil.video_1_md5, false, "unveil-1.mp4", isasset, urllist, md5list, names, isvideo, true);
            CheckStringAndAdd(metadatacontentlocal.unveil.video_2_url, metadatacontentlocal.unveil.video_2_md5, false, "unveil-2.mp4", isasset, urllist, md5list, names, isvideo, true);
        }

        CheckStringAndAdd(metadatacontentlocal.invitation.marker_dat_url, metadatacontentlocal.invitation.marker_dat_md5, false, "invitation-marker.dat", isasset, urllist, md5list, names, isvideo, false);
        CheckStringAndAdd(metadatacontentlocal.invitation.marker_xml_url, metadatacontentlocal.invitation.marker_xml_md5, false, "invitation-marker.xml", isasset, urllist, md5list, names, isvideo, false);

        CheckStringAndAdd(metadatacontentlocal.lanyard.marker_dat_url, metadatacontentlocal.lanyard.marker_dat_md5, false, "lanyard-marker.dat", isasset, urllist, md5list, names, isvideo, false);
        CheckStringAndAdd(metadatacontentlocal.lanyard.marker_xml_url, metadatacontentlocal.lanyard.marker_xml_md5, false, "lanyard-marker.xml", isasset, urllist, md5list, names, isvideo, false);

        CheckStringAndAdd(metadatacontentlocal.invitation.video_0_url, metadatacontentlocal.invitation.video_0_md5, false, "invitation.mp4", isasset, urllist, md5list, names, isvideo, true);
        CheckStringAndAdd(metadatacontentlocal.invitation.video_1_url, metadatacontentlocal.invitation.video_1_md5, false, "invitation-1.mp4", isasset, urllist, md5list, names, isvideo, true);

        // Files completed in an earlier run now pass CheckFileVersion and drop out, so only the
        // remaining ones are fetched.
        if (isasset.Count > 0)
        {
            DownloadMaxNumber = isasset.Count;
            StartCoroutine(DownLoadAssets());
        }
    }

    /// <summary>
    /// Requires ContentUpdateProcess to have run first; otherwise isasset is null. Runs whatever is
    /// queued, even if the queue is empty.
    /// </summary>
    public void StartDownLoad(Action<string, string> successCallback, Action<string> failCallback)
    {
        onSuccess = successCallback;
        onFail = failCallback;

        DownloadMaxNumber = isasset.Count;

        StartCoroutine(DownLoadAssets());
    }

    /// <summary>
    /// Walks the parallel lists in order. Each item waits only for DownLoadFile itself, which
    /// starts the actual transfer as a separate coroutine, so transfers for several items can run
    /// at once.
    /// </summary>
    IEnumerator DownLoadAssets()
    {
        for (int i = 0; i < isasset.Count; i++)
        {
            // CoroutineWithData wraps DownLoadFile so its yielded value can be read. The loop
            // yields the wrapper's coroutine before moving to the next index.
            CoroutineWithData cd = new CoroutineWithData(this, DownLoadFile(isasset[i], names[i], urllist[i], md5list[i], onSuccess, onFail, isvideo[i]));
            yield return cd.coroutine;
        }
    }

    /// <summary>
    /// Dispatches each server reply by Status and copies its fields into PlayerPrefs. Replies with
    /// a code other than 200 are ignored, and an unknown Status does nothing.
    /// </summary>
    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e)
    {
        // The server-provided UI strings are stored before ContentUpdateProcess runs, so they are
        // available when onDownloadCheck fires.
        if (e.Status == "assetbundle" && e.MetadataContent.meta.code == 200)
        {
            PlayerPrefs.SetString("download-error", e.MetadataContent.result.messages.download_error);
            PlayerPrefs.SetString("downloading", e.MetadataContent.result.messages.downloading);
            PlayerPrefs.SetString("update-available", e.MetadataContent.result.messages.update_available);
            PlayerPrefs.SetString("download-error-title", e.MetadataContent.result.messages.download_error_title);
            PlayerPrefs.SetString("update-available-title", e.MetadataContent.result.messages.update_available_title);
            ContentUpdateProcess(e.MetadataContent.result);
        }
        else if (e.Status == "timetable")
        {
            if (e.Metadata.meta.code == 200)
            {
                PlayerPrefs.SetString("wifiTime", e.Metadata.result.wifi);
                PlayerPrefs.SetString("unveilTime", e.Metadata.result.unveil);
                PlayerPrefs.SetString("lanyardTime", e.Metadata.result.lanyard_checked_in);
                PlayerPrefs.SetString("endTime", e.Metadata.result.auto_start_end);
                PlayerPrefs.SetString("lanyardNoCheckTime", e.Metadata.result.lanyard);
                PlayerPrefs.SetInt("unveil-duration", e.Metadata.result.unveil_duration);
                // Applies the new timetable at once instead of waiting for the next 0.1 s tick.
                SetNowTimeTable();
            }
        }
        else if (e.Status == "camera")
        {
            if (e.MetadataCamera.meta.code == 200)
            {
                PlayerPrefs.SetString("camera-setting-json", e.RawJsonString);
                PlayerPrefs.SetInt("camera-refresh-interval", e.MetadataCamera.result.camera.refresh_interval);
                PlayerPrefs.SetInt("camera-focus-interval", e.MetadataCamera.result.camera.focus_interval);
                PlayerPrefs.SetFloat("camera-exposure-level-start", e.MetadataCamera.result.camera.exposure_level_start);
                PlayerPrefs.SetFloat("camera-exposure-level-end", e.MetadataCamera.result.camera.exposure_level_end);
                PlayerPrefs.SetInt("camera-exposure-interval", e.MetadataCamera.result.camera.exposure_interval);

                PlayerPrefs.SetInt("led-blink-interval", e.MetadataCamera.result.led.blink_interval);
                PlayerPrefs.SetInt("scan-mode", e.MetadataCamera.result.scan_mode);
            }
        }
        else if (e.Status == "g70")
        {
            if (e.Metadata.meta.code == 200)
            {
                // Once "userCheck" is "Y", CheckEncodeEmail stops calling ServerAPI_G70. Any other
                // answer leaves the key untouched, so the call repeats on the next check.
                if (e.Metadata.result.check == "Y")
                {
                    PlayerPrefs.SetString("userCheck", "Y");
                }
            }
        }
        else if (e.Status == "s70")
        {
            if (e.Metadata.meta.code == 200)
            {
                PlayerPrefs.SetString("disclaimer-text", e.Metadata.result.text);
                PlayerPrefs.SetString("disclaimer-from", e.Metadata.result.from);
                PlayerPrefs.SetString("disclaimer-to", e.Metadata.result.to);
                PlayerPrefs.SetString("disclaimer-timezone", e.Metadata.result.timezone);
            }
        }
        else if (e.Status == "s80")
        {
            if (e.Metadata.meta.code == 200)
            {
                PlayerPrefs.SetString("wifi-text", e.Metadata.result.text);
                PlayerPrefs.SetString("wifi-ssid", e.Metadata.result.ssid);
                PlayerPrefs.SetString("wifi-pass", e.Metadata.result.password);
                PlayerPrefs.SetString("wifi-from", e.Metadata.result.from);
                PlayerPrefs.SetString("wifi-to", e.Metadata.result.to);
                PlayerPrefs.SetString("wifi-timezone", e.Metadata.result.timezone);
                PlayerPrefs.SetString("wifi-wpa", e.Metadata.result.security);

                PlayerPrefs.SetString("wifi-error-title", e.Metadata.result.messages.error_title);
                PlayerPrefs.SetString("wifi-error", e.Metadata.result.messages.error);
                PlayerPrefs.SetString("wifi-manual-connection-title", e.Metadata.result.messages.manual_connection_title);
                PlayerPrefs.SetString("wifi-manual-connection", e.Metadata.result.messages.manual_connection);
            }
        }
    }

    /// <summary>
    /// Reads qrimage.png from persistentDataPath, decodes it as a QR code, and stores the decoded
    /// text as "encodedEmail". A missing file makes File.ReadAllBytes throw, which ends the
    /// coroutine before anything is stored.
    /// </summary>
    IEnumerator QRCodeToEncodeEmail()
    {
        yield return new WaitForEndOfFrame();

        var qrPath = Application.persistentDataPath + "/qrimage.png";
        byte[] results = File.ReadAllBytes(qrPath);

        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(results);
        yield return new WaitForSeconds(1);

        // Unity's GetPixels32 returns rows bottom-up. The loop below walks y from H-1 down to 0,
        // so d is filled top row first, one value per pixel from r, g and b.
        Color32[] c = tex.GetPixels32();
        int W = tex.width;
        int H = tex.height;

        int WxH = W * H;
        sbyte[] d = new sbyte[WxH];
        for (int z = 0, y = H - 1; y >= 0; y--)
        {
            for (int x = 0; x < W; x++)
            {
                d[z++] = (sbyte)((c[y * W + x].r << 16) | (c[y * W + x].g << 8) | c[y * W + x].b);
            }
        }

        var qreader = new com.google.zxing.qrcode.QRCodeReader();
        // The decoder takes the flattened buffer with its width and height. The stored value is
        // whatever text it returns.
        var result = qreader.decode(d, W, H);
        var encodeEmail = result.Text;
        PlayerPrefs.SetString("encodedEmail", encodeEmail);
    }

    /// <summary>
    /// Sets the phase flags from the stored timetable. Users with a QR image get the wifi, unveil
    /// and lanyard windows. Everyone else takes the simpler lanyard-only path in
    /// NoCheckInTimeTable. With a QR image but no stored times, the flags are left as they are.
    /// </summary>
    void SetNowTimeTable()
    {
        if (PlayerPrefs.HasKey("qrimage"))
        {
            if (PlayerPrefs.GetString("qrimage") == "Y")
            {
                // endTime is parsed alongside the others, but only these three keys are checked
                // first.
                if (PlayerPrefs.HasKey("wifiTime") && PlayerPrefs.HasKey("unveilTime") && PlayerPrefs.HasKey("lanyardTime"))
                {
                    wifiTime = Convert.ToDateTime(PlayerPrefs.GetString("wifiTime")).ToUniversalTime();
                    unveilTime = Convert.ToDateTime(PlayerPrefs.GetString("unveilTime")).ToUniversalTime();
                    lanyardTime = Convert.ToDateTime(PlayerPrefs.GetString("lanyardTime")).ToUniversalTime();
                    endTime = Convert.ToDateTime(PlayerPrefs.GetString("endTime")).ToUniversalTime();

                    var now = DateTime.UtcNow + ntcTimeSpan;

                    var span_wifi = now - wifiTime;
                    var span_unveil = now - unveilTime;
                    var span_lanyard = now - lanyardTime;

                    // Whole minutes rounded down, so a span of 1 day 2 h 5 min gives 1565 and a
                    // span of -30 s gives -1, not yet started.
                    int minspan_wifi = (int)Math.Floor(span_wifi.TotalMinutes);
                    int minspan_unveil = (int)Math.Floor(span_unveil.TotalMinutes);
                    int minspan_lanyard = (int)Math.Floor(span_lanyard.TotalMinutes);

                    // The four checks run in sequence, so a later matching block overrides an
                    // earlier one. With times ordered wifi < unveil < lanyard, exactly one block
                    // applies. For example, 10 minutes after the unveil time and before the
                    // lanyard time, only the third block matches.
                    if (minspan_wifi < 0)
                    {
                        isInvitation = true;
                        isWifi = false;
                        isUnveil = false;
                        isLanyard = false;
                        isNorlenorUnveil = false;
                    }

                    if (minspan_wifi >= 0 && minspan_unveil < 0)
                    {
                        isInvitation = false;
                        isWifi = true;
                        isUnveil = true;
                        isLanyard = false;
                        isNorlenorUnveil = false;
                    }

                    // In this window unveil stays true and isNorlenorUnveil turns on; the wifi
                    // window before it had unveil true with isNorlenorUnveil false.
                    if (minspan_unveil >= 0 && minspan_lanyard < 0)
                    {
                        isInvitation = false;
                        isWifi = false;

                        isUnveil = true;
                        isLanyard = false;
                        isNorlenorUnveil = true;
                    }

                    if (minspan_lanyard >= 0)
                    {
                        isInvitation = false;
                        isWifi = false;
                        isUnveil = false;
                        isNorlenorUnveil = false;
                        isLanyard = true;
                    }

                    // isAutoStartEnd is only ever set true here, never reset, so once the end time
                    // has passed it stays true for the rest of the session.
                    var span_end = now - endTime;
                    int minspan_end = (int)Math.Floor(span_end.TotalMinutes);

                    if (minspan_end >= 0)
                    {
                        isAutoStartEnd = true;
                    }
                }
            }
            else
            {
                NoCheckInTimeTable();
            }
        }
        else
        {
            NoCheckInTimeTable();
        }
    }


    /// <summary>
    /// Runs for the component's lifetime from Init, re-evaluating the timetable ten times a second
    /// so flags change near the boundaries without any event.
    /// </summary>
    IEnumerator TimeTableCheckTick()
    {
        while (true)
        {
            SetNowTimeTable();
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Lanyard-only timetable for users without a QR image. Before the stored lanyard time the
    /// invitation phase is active; from that minute on, the lanyard phase is.
    /// </summary>
    void NoCheckInTimeTable()
    {
        // Without a stored time nothing changes. isNorlenorUnveil is never touched on this path.
        if (PlayerPrefs.HasKey("lanyardNoCheckTime"))
        {
            lanyardTime = Convert.ToDateTime(PlayerPrefs.GetString("lanyardNoCheckTime")).ToUniversalTime();
            var now = DateTime.UtcNow + ntcTimeSpan;
            var span_lanyard = now - lanyardTime;
            int minspan_lanyard = (int)Math.Floor(span_lanyard.TotalMinutes);

            if (minspan_lanyard >= 0)
            {
                isInvitation = false;
                isWifi = false;
                isUnveil = false;
                isLanyard = true;
            }
            else
            {
                isInvitation = true;
                isWifi = false;
                isUnveil = false;
                isLanyard = false;
            }
        }
    }

    /// <summary>
    /// When the build runs from an Android .obb, streaming assets cannot be read as plain files.
    /// The marker files are therefore copied out once per run, and obbisok blocks a second start.
    /// </summary>
    private void Update()
    {
        if (Application.platform == RuntimePlatform.Android && Application.dataPath.Contains(".obb") && !obbisok)
        {
            StartCoroutine(CheckSetUp());
            obbisok = true;
        }
    }

    /// <summary>
    /// Copies each entry of paths one after another, each waiting for the previous to finish, then
    /// pauses one second.
    /// </summary>
    public IEnumerator CheckSetUp()
    {
        for (int i = 0; i < paths.Length; i++)
        {
            yield return StartCoroutine(PullStreamingAssetFromObb(paths[i]));
        }

        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Copies one streaming asset into the same relative path under persistentDataPath, creating
    /// folders as needed. An existing target is kept, and a read error writes nothing.
    /// </summary>
    public IEnumerator PullStreamingAssetFromObb(string sapath)
    {
        if (!File.Exists(Application.persistentDataPath + "/" + sapath))
        {
            WWW unpackerWWW = new WWW(Application.streamingAssetsPath + "/" + sapath);
            while (!unpackerWWW.isDone) { yield return null; }
            if (!string.IsNullOrEmpty(unpackerWWW.error))
            {
                unpackerWWW.Dispose();
                yield break;
            }
            if (!Directory.Exists(Path.GetDirectoryName(Application.persistentDataPath + "/" + sapath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Application.persistentDataPath + "/" + sapath));
            }
            File.WriteAllBytes(Application.persistentDataPath + "/" + sapath, unpackerWWW.bytes);
            unpackerWWW.Dispose();
        }
        yield return 0;
    }


    /// <summary>
    /// Works out where a file lives from its URL, then either publishes the stored copy or starts
    /// DownloadAndCheckMD5. For a URL ending in /a/b/1.0.2/name, a non-video file goes to
    /// persistentDataPath/a/b/name, and a video goes to persistentDataPath/a/name, dropping the
    /// segment after a.
    /// </summary>
    public IEnumerator DownLoadFile(bool isAsset, string filename, string url, string md5, Action<string, string> successCallback, Action<string> failCallback, bool isVideo = false)
    {
        // At least four path segments are needed for the negative indexes below.
        string[] contentCtx = url.Split('/');
        string folderpath;
        if (isVideo)
        {
            folderpath = Application.persistentDataPath + "/" + contentCtx[contentCtx.Length - 4];
        }
        else
        {
            folderpath = Application.persistentDataPath + "/" + contentCtx[contentCtx.Length - 4] + "/" + contentCtx[contentCtx.Length - 3];
        }

        string filepath = folderpath + "/" + contentCtx[contentCtx.Length - 1];
        string fileversion = contentCtx[contentCtx.Length - 2];
        string bundlename = contentCtx[contentCtx.Length - 1];
        string keyname = contentCtx[contentCtx.Length - 1] + "-version";

        if (!Directory.Exists(folderpath))
        {
            Directory.CreateDirectory(folderpath);
        }

        // bundlename comes from the URL's last segment, while filename comes from the queued names
        // list. SetFilePathAndVersion only recognises bundlename values that match its case
        // labels.
        if (!PlayerPrefs.HasKey(keyname))
        {
            // Started, not yielded, so this coroutine ends right away and the caller moves on
            // while the transfer runs.
            StartCoroutine(DownloadAndCheckMD5(isAsset, filename, url, md5, filepath, keyname, fileversion, bundlename, successCallback, failCallback, DownloadProgress));
        }
        else
        {
            // The matching version is reported as success immediately, with the path derived from
            // the URL rather than the stored path.
            if (fileversion == PlayerPrefs.GetString(keyname))
            {
                SetFilePathAndVersion(bundlename, filepath, fileversion);
                successCallback(filename, filepath);
                yield return "success";
            }
            else
            {
                StartCoroutine(DownloadAndCheckMD5(isAsset, filename, url, md5, filepath, keyname, fileversion, bundlename, successCallback, failCallback, DownloadProgress));
            }
        }
    }

    /// <summary>
    /// Downloads the whole file into memory, checks its MD5 against the server's value, and only
    /// then writes it and records the version. A failed or mismatched download leaves PlayerPrefs
    /// unchanged, so CheckFileVersion queues the file again next time.
    /// </summary>
    private IEnumerator DownloadAndCheckMD5(bool isAsset, string filename, string url, string md5, string filepath, string keyname, string fileversion, string bundlename, Action<string, string> successCallback, Action<string> failCallback, Action<float> progressCallback)
    {

        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            UnityWebRequest req = UnityWebRequest.Head(url);
            yield return req.Send();
            string size = req.GetResponseHeader("Content-Length");
            req.Dispose();

            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();
            progressCallback(www.downloadProgress);
            if (www.isNetworkError || www.isHttpError)
            {
                failCallback("download error");
            }
            else
            {
                byte[] results = www.downloadHandler.data;
                // GetHash returns uppercase hex, and the comparison is exact. The server's md5
                // must therefore be 32 uppercase hex characters, or every download reports "file
                // md5 error".
                var filemd5 = GetHash(results);

                if (filemd5 == md5)
                {
                    File.WriteAllBytes(filepath, results);

                    while (!File.Exists(filepath))
                    {
                        yield return new WaitForSeconds(0.05f);
                    }

                    // Asset bundles also fetch "<url>.manifest" beside the file. That fetch is not
                    // awaited, and its failure does not affect the success reported here.
                    if (isAsset)
                    {
                        string urlmani = url + ".manifest";
                        string filepathmani = filepath + ".manifest";
                        StartCoroutine(DownloadManifest(urlmani, filepathmani));
                    }

                    // The version key is written last, after the file is on disk, so a crash
                    // mid-write does not mark the file as current.
                    PlayerPrefs.SetString(keyname, fileversion);
                    PlayerPrefs.SetString(keyname + "-native-path", filepath);
                    SetFilePathAndVersion(bundlename, filepath, fileversion, true);
                    successCallback(filename, filepath);
                    yield return "success";
                }
                else
                {
                    failCallback("file md5 error");
                }
            }
        }
    }

    private void DownloadProgress(float percent)
    {
    }


    /// <summary>
    /// Saves one manifest file. Errors are only logged, and no PlayerPrefs key tracks manifests.
    /// </summary>
    private IEnumerator DownloadManifest(string url, string filepath)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                byte[] results = www.downloadHandler.data;

                File.WriteAllBytes(filepath, results);

                while (!File.Exists(filepath))
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
    }


    /// <summary>
    /// Maps a file name to its static path and version fields. Names without a case label are
    /// ignored.
    /// </summary>
    void SetFilePathAndVersion(string bundlename, string filepath, string version, bool firebase = false)
    {
        switch (bundlename)
        {
            case "invitation":
                InvitationPath = filepath;
                InvitationVersion = version;
                break;
            case "wifi":
                WifiPath = filepath;
                WifiVersion = version;
                // The firebase flag is true only after a fresh verified download. In that case the
                // new wifi, unveil or lanyard version is sent as an analytics user property;
                // invitation, marker and video versions are not reported.
                if (firebase)
                {
                    UnpackFirebaseAnalytics.GetInstance.SetUserProperty(UnpackFirebaseAnalytics.CONTENT_WIFI, version);
                }
                break;
            case "unveil":
                UnveilPath = filepath;
                UnveilVersion = version;
                if (firebase)
                {
                    UnpackFirebaseAnalytics.GetInstance.SetUserProperty(UnpackFirebaseAnalytics.CONTENT_UNVEIL, version);
                }
                break;
            case "lanyard":
                LanyardPath = filepath;
                LanyardVersion = version;
                if (firebase)
                {
                    UnpackFirebaseAnalytics.GetInstance.SetUserProperty(UnpackFirebaseAnalytics.CONTENT_LANYARD, version);
                }
                break;

            case "invitation-marker.dat":
                InvitationMarkerDatPath = filepath;
                InvitationMarkerDatVersion = version;
                break;
            case "invitation-marker.xml":
                InvitationMarkerXmlPath = filepath;
                InvitationMarkerXmlVersion = version;
                break;
            case "wifi-marker.dat":
                WifiMarkerDatPath = filepath;
                WifiMarkerDatVersion = version;
                break;
            case "wifi-marker.xml":
                WifiMarkerXmlPath = filepath;
                WifiMarkerXmlVersion = version;
                break;
            case "unveil-marker.dat":
                UnveilMarkerDatPath = filepath;
                UnveilMarkerDatVersion = version;
                break;
            case "unveil-marker.xml":
                UnveilMarkerXmlPath = filepath;
                UnveilMarkerXmlVersion = version;
                break;
            case "lanyard-marker.dat":
                LanyardMarkerDatPath = filepath;
                LanyardMarkerDatVersion = version;
                break;
            case "lanyard-marker.xml":
                LanyardMarkerXmlPath = filepath;
                LanyardMarkerXmlVersion = version;
                break;

            case "invitation.mp4":
                InvitationVideo0Path = filepath;
                InvitationVideo0Version = version;
                break;
            case "invitation-1.mp4":
                InvitationVideo1Path = filepath;
                InvitationVideo1Version = version;
                break;
            case "unveil-0.mp4":
                UnveilVideo0Path = filepath;
                UnveilVideo0Version = version;
                break;
            case "unveil-1.mp4":
                UnveilVideo1Path = filepath;
                UnveilVideo1Version = version;
                break;
            case "unveil-2.mp4":
                UnveilVideo2Path = filepath;
                UnveilVideo2Version = version;
                break;            
            default:
                break;
        }
    }

    /// <summary>
    /// Asks an NTP server for the current time over UDP port 123 and returns it as a DateTime
    /// counted from the NTP era start in 1900. Any failure (DNS, socket or timeout) is logged and
    /// falls back to the device's UtcNow, which makes CheckTimeSpan's offset close to zero.
    /// </summary>
    public static DateTime GetNetworkTime()
    {
        try
        {
            var ntpData = new byte[48];
            ntpData[0] = 0x1B; //LI, Version, Mode

            // Only the first resolved address is tried.
            IPAddress[] addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;
            IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

            using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(ipEndPoint);
            socket.ReceiveTimeout = 3000;

            socket.Send(ntpData);
            // With no reply in 3 s this throws, and the catch below returns the device clock.
            socket.Receive(ntpData);
            socket.Close();

            // Bytes 40 to 47 of the 48-byte reply are the server's transmit timestamp. It is read
            // big-endian as whole seconds (intPart) and a 32-bit fraction of a second (fractPart).
            ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
            ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

            // The fraction is scaled by 1000 over 2^32. For example, fractPart 0x80000000 adds 500
            // ms, and intPart 2 with that fraction gives 2500 ms.
            var milliseconds = intPart * 1000 + (fractPart * 1000) / 0x100000000L;

            var networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);

            return networkDateTime;
        }
        catch (Exception e)
        {
            Debug.Log("Socket error: " + e);
            // Same clock as the device, so an unreachable server never shifts the timetable.
            return DateTime.UtcNow;
        }
    }

    /// <summary>
    /// MD5 of the bytes as 32 hex characters, two per byte, uppercased at the end so it matches the
    /// server's format in DownloadAndCheckMD5.
    /// </summary>
    private string GetHash(byte[] bytes)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hash = md5.ComputeHash(bytes);
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }
        return sb.ToString().ToUpper();
    }

    /// <summary>
    /// A download handler that streams received chunks straight into a file instead of holding them
    /// in memory. It reports progress as bytes written over the announced Content-Length.
    /// </summary>
    private class FileDownloadHandler : DownloadHandlerScript
    {
        private FileStream fs;
        private int offset = 0;
        private int length = 0;

        public FileDownloadHandler(string path, byte[] buffer) : base(buffer)
        {
            fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }

        /// <summary>
        /// offset counts bytes written so far. Returning true tells the request to keep sending
        /// data.
        /// </summary>
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            fs.Write(data, 0, dataLength);
            offset += dataLength;
            return true;
        }

        protected override void CompleteContent()
        {
            fs.Dispose();
        }

        protected override void ReceiveContentLength(int contentLength)
        {
            length = contentLength;
        }

        /// <summary>
        /// Zero until a Content-Length arrives, which avoids dividing by zero. For example, 250 of
        /// 1000 bytes gives 0.25.
        /// </summary>
        protected override float GetProgress()
        {
            if (length == 0)
            {
                return 0;
            }

            return (float)offset / length;
        }
    }
}
