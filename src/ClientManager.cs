/*
 * Wraps a set of HTTP endpoints of one server behind a single persistent Unity component, and
 * defines the serializable classes that JsonUtility fills from the replies. Callers use the
 * ServerAPI_* methods, which start coroutines. Each coroutine sends a UnityWebRequest, rewrites
 * the hyphenated JSON keys in the reply with GetJSONString, parses the result into a wrapper
 * class, and raises ServerAPIEvent with a lowercase status string. OnServerAPIEventHandler,
 * attached by Init, listens to those same events and reacts to certain meta codes. On 200 from the
 * token calls it stores the token in PlayerPrefs; otherwise it requests a new token with A20 or
 * re-initialises with A10. All requests read the uid, and most read the token, from PlayerPrefs,
 * so that store is the shared state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Default reply wrapper: a meta block plus one Result object. The handler inspects it for every
/// status other than s20, assetbundle and camera.
/// </summary>
[Serializable]
public class MetaData
{
    // codes
    // 200 : Success
    // 300 : Can’t find firmware with os type
    // 301 : Access token has expired
    // 302 : Access token is invalid
    // 303 : Auth code has expired

    public Meta meta;
    public Result result;
}

/// <summary>
/// Wrapper for replies whose result is a JSON array; only the S20 coroutine parses into it, and the
/// handler reads it for status "s20".
/// </summary>
[Serializable]
public class MetaDataList
{
    public Meta meta;
    public Result[] result;
}

/// <summary>
/// Wrapper used only by the asset-bundle request; its result groups several Content download
/// descriptors.
/// </summary>
[Serializable]
public class MetaDataContent
{
    public Meta meta;
    public ResultContent result;
}

/// <summary>
/// Wrapper used only by the camera request. The handler reads its meta for status "camera".
/// </summary>
[Serializable]
public class MetaDataCamera
{
    public Meta meta;
    public ResultCamera result;
}

/// <summary>
/// Status block carried by every wrapper. The handler branches on code, using the values listed on
/// MetaData.
/// </summary>
[Serializable]
public class Meta
{
    public int code;
    public string message;
    public string version;
}

/// <summary>
/// One flat class shared by the single-object endpoints. JsonUtility fills only the fields whose
/// names match keys in the reply and leaves the rest at their defaults, so the fields that are set
/// depend on which endpoint answered.
/// </summary>
[Serializable]
public class Result
{
    /// <summary>
    /// JSON key names are matched exactly, so this field is filled only because GetJSONString first
    /// rewrites the key "x-unpacked-token" to this spelling.
    /// </summary>
    public string x_unpacked_token;
    public string policy;
    
    public int index;
    public string linkUrl;
    public string vParam;
    public string title;
    public string thumbnail;
    public string date;
    public string status;
    public string timezone;

    public string liveState;
    public string liveUrl;

    /// <summary>
    /// C# identifiers cannot begin with a digit. GetJSONString prefixes every "360live" with an
    /// underscore, so a key such as "360liveState" arrives here as "_360liveState".
    /// </summary>
    public string _360liveState;
    public string _360liveUrl;

    public string android;
    public string iOS;
    public string register;
    public string msg;
    public string message;
    /// <summary>
    /// Nested object; parsed only when the reply's "messages" value is a JSON object with the keys
    /// of WifiMessage.
    /// </summary>
    public WifiMessage messages;
    public string security;
    public string disclaimerText;

    public string from;
    public string to;
    public string text;
    public string ssid;
    public string password;
    public string version;
    public string uri;
    public string group;

    public string encodedEmail;
    public string qrUrl;

    /// <summary>
    /// Filled from "info-event" and "info-open" after GetJSONString swaps their hyphens for
    /// underscores.
    /// </summary>
    public string info_event;
    public string info_open;
    public string completed;
    public string check;
    public string wifi;
    public string unveil;
    public string lanyard;
    /// <summary>
    /// Filled from the key "lanyard-checked-in". GetJSONString must replace that whole key; a
    /// replacement of "lanyard-" alone is not in its list.
    /// </summary>
    public string lanyard_checked_in;
    public string auto_start_end;
    public int unveil_duration;
}

/// <summary>
/// Each member holds a set of download URLs and checksums for one content group of the asset-bundle
/// reply.
/// </summary>
[Serializable]
public class ResultContent
{
    public Content marker;
    public Content invitation;
    public Content wifi;
    public Content unveil;
    public Content lanyard;
    public Content messages;
}

/// <summary>
/// scan_mode is filled from the key "scan-mode" after the rewrite in GetJSONString.
/// </summary>
[Serializable]
public class ResultCamera
{
    public UnveilCamera camera;
    public UnveilLed led;
    public int scan_mode;
}


/// <summary>
/// Field names mirror the hyphenated server keys after rewriting. Some arrive through two steps:
/// "marker-dat-url" first becomes "marker-dat_url" via the "dat-url" rule, then "marker_dat_url"
/// via the later "marker-" rule.
/// </summary>
[Serializable]
public class Content
{
    public string dat_url;
    public string dat_md5;
    public string xml_url;
    public string xml_md5;
    public string ios_url;
    public string ios_md5;
    public string android_url;
    public string android_md5;

    public string marker_dat_url;
    public string marker_dat_md5;
    public string marker_xml_url;
    public string marker_xml_md5;

    /// <summary>
    /// "video-0-url" becomes "video_0_url" through the "video-0-" prefix rule; the same holds for
    /// indices 1 and 2.
    /// </summary>
    public string video_0_url;
    public string video_0_md5;

    public string video_1_url;
    public string video_1_md5;

    public string video_2_url;
    public string video_2_md5;

    /// <summary>
    /// "download-error-title" ends up here in two steps. The earlier "download-error" rule turns it
    /// into "download_error-title", and the later "error-title" rule completes it to
    /// "download_error_title".
    /// </summary>
    public string download_error;
    public string downloading;
    public string update_available;
    public string download_error_title;
    public string update_available_title;

}

/// <summary>
/// Keys "manual-connection-title" and "manual-connection" map here. GetJSONString replaces the
/// longer key first; otherwise the shorter rule would leave "manual_connection-title", which no
/// later rule matches.
/// </summary>
[Serializable]
public class WifiMessage
{
    public string error_title;
    public string error;
    public string manual_connection_title;
    public string manual_connection;
}

/// <summary>
/// Filled from hyphenated keys. "refresh-interval", "focus-interval" and "exposure-interval" all
/// pass through the generic "-interval" rule, and "exposure-level-start" and "exposure-level-end"
/// pass through the "exposure-level-" rule.
/// </summary>
[Serializable]
public class UnveilCamera
{
    public int refresh_interval;
    public int focus_interval;
    public float exposure_level_start;
    public float exposure_level_end;
    public int exposure_interval;
}

/// <summary>
/// Coroutine host for every request. It must exist on an active GameObject for StartCoroutine to
/// run, which GetInstance ensures.
/// </summary>
public class ClientManager : MonoBehaviour
{
    
    /// <summary>
    /// Backing field for GetInstance; it stays null until the first access.
    /// </summary>
    private static ClientManager _instance;
    
    /// <summary>
    /// Base URL; every request concatenates it with one of the path constants below.
    /// </summary>
    public static string SERVER_HOST = "https://api.event-rsvp.example";

    /// <summary>
    /// Relative paths. Each is appended directly to SERVER_HOST, so each must begin with a slash.
    /// </summary>
    public static string S10 = "/v3/settings/policy";
    public static string S20 = "/v3/settings/videos";
    public static string S30 = "/v4/settings/dday";
    public static string S40 = "/v3/settings/livestate";
    public static string S41 = "/v3/settings/360livestate";
    public static string S50 = "/v1/settings/version";
    public static string S60 = "/v3/settings/registration";
    public static string S70 = "/v3/settings/disclaimer";
    public static string S80 = "/v3/settings/wifi";

    public static string G20 = "/v3/guest/register";
    public static string G50 = "/v3/guest/check";
    public static string G60 = "/v3/guest/qr";
    public static string G70 = "/v3/guest/checkin";
    public static string G80 = "/v3/guest/sendqr";

    public static string C10 = "/v3/checkin/register";
    public static string C20 = "/v3/checkin/email";

    /// <summary>
    /// Token endpoints. A10 posts device details and A20 is a GET; both carry only the uid header,
    /// and their replies are expected to contain x-unpacked-token.
    /// </summary>
    public static string A10 = "/v3/auth/init";
    public static string A20 = "/v3/auth/token";

    public static string R10 = "/v3/rsvp/setting";

    public static string ASSETBUNDLE = "/v1/settings/arBundles";
    public static string TIMETABLE = "/v1/settings/arSchedule";
    public static string CAMERA = "/v3/settings/camera";
    
    /// <summary>
    /// Sent as the topicInfo form field whenever RefreshToken re-runs A10.
    /// </summary>
    private string topic = "STAR_UNPK";

    public ClientManager()
    {

    }
    /// <summary>
    /// Lazily creates a new GameObject with this component on first access and returns the same
    /// instance afterwards. It does not call Init, so the event subscription and scene persistence
    /// apply only once a caller invokes Init.
    /// </summary>
    public static ClientManager GetInstance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, so a
            // destroyed instance is replaced by a fresh object here.
            if (_instance == null)
            {
                GameObject obj = new GameObject("ClientManager");
                _instance = obj.AddComponent<ClientManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Should run once per instance. Each call adds another subscription, and then every event
    /// would be handled, and every refresh request sent, once per call.
    /// </summary>
    public void Init()
    {
        // Keeps the hosting object alive across scene loads, so coroutines in flight and the event
        // subscription survive a scene change.
        DontDestroyOnLoad(this);
        ServerAPIEvent.ServerAPIEventHandler += OnServerAPIEventHandler;
    }

    /// <summary>
    /// Reacts to this class's own replies, which come back through ServerAPIEvent. The wrapper it
    /// inspects follows the status: s20, assetbundle and camera fill only their own wrapper, and
    /// anything else falls through to e.Metadata. Reading the wrong one would dereference a null
    /// argument.
    /// </summary>
    protected virtual void OnServerAPIEventHandler(object sender, ServerAPIEventArgs e)
    {
        // For the token calls, 200 stores the new token and 303 restarts the flow with A10. Codes
        // 301 and 302 are not acted on in this branch.
        if (e.Status == "a10")
        {
            if (e.Metadata.meta.code == 200)
            {
                // Later requests read the token from PlayerPrefs when they build their headers, so
                // this stored value is what they send from now on.
                PlayerPrefs.SetString("x-unpacked-token", e.Metadata.result.x_unpacked_token);
            }
            else if(e.Metadata.meta.code == 303)
            {
                RefreshToken();
            }
        }
        else if (e.Status == "a20")
        {
            if (e.Metadata.meta.code == 200)
            {
                PlayerPrefs.SetString("x-unpacked-token", e.Metadata.result.x_unpacked_token);
            }
            else if(e.Metadata.meta.code == 303)
            {
                RefreshToken();
            }
        }
        else if (e.Status == "s20")
        {
            // For data endpoints, 301 or 302 asks A20 for a new token with the stored uid, and 303
            // re-runs A10. The original request is not repeated afterwards.
            if (e.MetadataList.meta.code == 301 || e.MetadataList.meta.code == 302)
                ServerAPI_A20(PlayerPrefs.GetString("x-unpacked-uid"));
            else if (e.MetadataList.meta.code == 303)
            {
                RefreshToken();
            }
                
        }
        else if (e.Status == "assetbundle")
        {
            if (e.MetadataContent.meta.code == 301 || e.MetadataContent.meta.code == 302)
                ServerAPI_A20(PlayerPrefs.GetString("x-unpacked-uid"));
            else if (e.MetadataContent.meta.code == 303)
            {
                RefreshToken();
            }
        }
        else if (e.Status == "camera")
        {
            if (e.MetadataCamera.meta.code == 301 || e.MetadataCamera.meta.code == 302)
                ServerAPI_A20(PlayerPrefs.GetString("x-unpacked-uid"));
            else if (e.MetadataCamera.meta.code == 303)
            {
                RefreshToken();
            }
        }
        else
        {
            // Covers s10 to s80 (apart from s20), g20, g60, g70, timetable and any other status
            // raised through ServerAPIEvent, all of which are read through the single-object
            // wrapper.
            if (e.Metadata.meta.code == 301 || e.Metadata.meta.code == 302)
                ServerAPI_A20(PlayerPrefs.GetString("x-unpacked-uid"));
            else if (e.Metadata.meta.code == 303)
            {
                RefreshToken();
            }
        }
    }

    /// <summary>
    /// Repeats the A10 call using the device details cached in PlayerPrefs under "os", "osVer",
    /// "model" and "push-token", together with the fixed topic field.
    /// </summary>
    private void RefreshToken()
    {
        ServerAPI_A10(PlayerPrefs.GetString("x-unpacked-uid"), PlayerPrefs.GetString("os"), PlayerPrefs.GetString("osVer"), PlayerPrefs.GetString("model"), topic, PlayerPrefs.GetString("push-token"));
    }

    // A10 - POST - init
    // q	body	{ “os”, “osVer”, “model”, “push-token”, “topicInfo” } / x-unpacked-uid	header	yes	init 한 uid 값
    IEnumerator ServerA10(string uid, string os_type, string os_ver, string device_model, string topic_info, string push_token)
    {
        // Builds a form-encoded POST body; UnityWebRequest.Post sets the matching content type.
        WWWForm form = new WWWForm();
        form.AddField("os", os_type);
        form.AddField("osVer", os_ver);
        form.AddField("model", device_model);
        form.AddField("topicInfo", topic_info);
        form.AddField("pushToken", push_token);
        UnityWebRequest www = UnityWebRequest.Post(SERVER_HOST + A10, form);
        // The A10 call identifies the device only by this uid header and does not send a token.
        www.SetRequestHeader("x-unpacked-uid", uid);

        // Suspends the coroutine until the request completes, without blocking the main thread.
        yield return www.SendWebRequest();
        // On a network or HTTP error the message is only logged and no event is raised. Listeners,
        // including the token handler, therefore never hear about failed requests.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // Normalises the keys before parsing, because JsonUtility maps JSON keys to field
            // names exactly and C# field names cannot contain hyphens.
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            // Waits one frame after parsing, so the event is raised on the following frame.
            yield return null;
            // The argument slots follow a fixed order of status, single wrapper, list wrapper,
            // rewritten JSON text, content wrapper, camera wrapper and raw text. The A10 and A20
            // calls pass no JSON text.
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("a10", metadata, null, null, null, null, null));
        }
    }

    // A20 - GET
    // q	x	x-unpacked-token.refresh-token	header	yes
    IEnumerator ServerA20(string uid)
    {
        // The token is fetched with a GET that carries only the uid header.
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + A20);
        www.SetRequestHeader("x-unpacked-uid", uid);

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("a20", metadata, null, null, null, null, null));
        }
    }

    // S10 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS10()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S10);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        // Sends the token stored by the handler; if a stored token is rejected, the 301/302 branch
        // of the handler requests a new one.
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            // Unlike the other settings requests, s10 raises its event without the JSON text.
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s10", metadata, null, null, null, null, null));
        }
    }

    // S20 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS20()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S20);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            // S20 is the only endpoint whose result is parsed as an array.
            MetaDataList metadata = JsonUtility.FromJson<MetaDataList>(jsonstr);
            yield return null;
            // The list wrapper goes in the third slot, which the handler reads as MetadataList for
            // status "s20". The rewritten text is passed as well.
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s20", null, metadata, jsonstr, null, null, null));
        }
    }

    // S30 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS30()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S30);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            // From this call onward each request also passes the rewritten JSON text in the fourth
            // slot, so listeners can parse it into other shapes.
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s30", metadata, null, jsonstr, null, null, null));
        }
    }

    // S40 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS40()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S40);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s40", metadata, null, jsonstr, null, null, null));
        }
    }

    // S41 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS41()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S41);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s41", metadata, null, jsonstr, null, null, null));
        }
    }

    // S50 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS50()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S50);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s50", metadata, null, jsonstr, null, null, null));
        }
    }

    // S60 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS60()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S60);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s60", metadata, null, jsonstr, null, null, null));
        }
    }

    // S70 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS70()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S70);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s70", metadata, null, jsonstr, null, null, null));
        }
    }

    // S80 - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerS80()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + S80);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("s80", metadata, null, jsonstr, null, null, null));
        }
    }

    // G20 - POST 기존방문객 진입 - info-event
    // q	x1 	{ “firstName”, “surname”, “passcode” }	body	yes
    IEnumerator ServerG20(string firstname, string surname, string passcode)
    {
        // Posts the name and passcode fields together with the platform string stored under "os",
        // which is sent as "source".
        WWWForm form = new WWWForm();
        form.AddField("firstName", firstname);
        form.AddField("surname", surname);
        form.AddField("passcode", passcode);
        form.AddField("source", PlayerPrefs.GetString("os"));
        UnityWebRequest www = UnityWebRequest.Post(SERVER_HOST + G20, form);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("g20", metadata, null, jsonstr, null, null, null));
        }
    }

    // G60 - POST RSVP QR코드 재발급 - Only RSVP checkin
    // q	x	{ “email” }	body	yes qr코드는 초대 이메일로 재발급됩니다.
    IEnumerator ServerG60(string email)
    {
        // The email is the only body field. The uid and token headers are added as on the GET
        // requests.
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        
        UnityWebRequest www = UnityWebRequest.Post(SERVER_HOST + G60, form);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("g60", metadata, null, jsonstr, null, null, null));
        }
    }

    // G70 - POST 공개초대
    // q	x	{ “email” }	body	yes
    IEnumerator ServerG70(string email)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", email);

        UnityWebRequest www = UnityWebRequest.Post(SERVER_HOST + G70, form);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("g70", metadata, null, jsonstr, null, null, null));
        }
    }

    // ASSETBUNDLES - GET 
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerAssetBundle()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + ASSETBUNDLE);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            // Parsed into the content wrapper, which goes in the fifth slot; the single and list
            // slots stay null.
            MetaDataContent metadata = JsonUtility.FromJson<MetaDataContent>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("assetbundle", null, null, jsonstr, metadata,null,null));
        }
    }

    // TIMETABLE - GET
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerTimeTable()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + TIMETABLE);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string jsonstr = GetJSONString(www.downloadHandler.text);
            // The timetable reply uses the flat MetaData shape, so its meta codes are handled by
            // the handler's fallback branch.
            MetaData metadata = JsonUtility.FromJson<MetaData>(jsonstr);
            yield return null;
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("timetable", metadata, null, jsonstr, null, null, null));
        }
    }

    // CAMERA - GET
    // q	x	x-unpacked-token	header	yes
    IEnumerator ServerCamera()
    {
        UnityWebRequest www = UnityWebRequest.Get(SERVER_HOST + CAMERA);
        www.SetRequestHeader("x-unpacked-uid", PlayerPrefs.GetString("x-unpacked-uid"));
        www.SetRequestHeader("x-unpacked-token", PlayerPrefs.GetString("x-unpacked-token"));

        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The unmodified reply is kept as well. GetJSONString rewrites substrings across the
            // whole text, and listeners can reach the original through the last argument.
            string rawjsonstr = www.downloadHandler.text;
            string jsonstr = GetJSONString(www.downloadHandler.text);
            MetaDataCamera metadata = JsonUtility.FromJson<MetaDataCamera>(jsonstr);
            yield return null;
            // The camera wrapper goes in the sixth slot and the raw text in the seventh; the
            // camera branch of the handler reads only MetadataCamera.
            ServerAPIEvent.Instance.ServerAPIEventTrigger(new ServerAPIEventArgs("camera", null, null, jsonstr, null, metadata, rawjsonstr));
        }
    }

    #region Get Modified JSON
    /// <summary>
    /// Applies literal substring replacements in a fixed order over the entire reply, values
    /// included as well as keys, to make the server's hyphenated keys valid C# field names. Later
    /// rules finish keys that earlier rules only partly rewrote, so the order of the lines below
    /// matters.
    /// </summary>
    private string GetJSONString(string str)
    {
        // Replace 'x-unpacked-token' with 'x_unpacked_token'
        string jsonstr = str;

        // Needed for MetaData.result.x_unpacked_token, which the handler stores after A10 and A20.
        jsonstr = jsonstr.Replace("x-unpacked-token", "x_unpacked_token");

        // Replace '360live' with '_360live'
        jsonstr = jsonstr.Replace("360live", "_360live");

        // Replace '-' with '_'
        jsonstr = jsonstr.Replace("info-event", "info_event");
        jsonstr = jsonstr.Replace("info-open", "info_open");

        // These run before the "marker-" rule, which then completes the marker_* fields of
        // Content.
        jsonstr = jsonstr.Replace("dat-url", "dat_url");
        jsonstr = jsonstr.Replace("dat-md5", "dat_md5");
        jsonstr = jsonstr.Replace("xml-url", "xml_url");
        jsonstr = jsonstr.Replace("xml-md5", "xml_md5");
        jsonstr = jsonstr.Replace("ios-url", "ios_url");
        jsonstr = jsonstr.Replace("ios-md5", "ios_md5");
        jsonstr = jsonstr.Replace("android-url", "android_url");
        jsonstr = jsonstr.Replace("android-md5", "android_md5");

        jsonstr = jsonstr.Replace("download-error", "download_error");
        jsonstr = jsonstr.Replace("update-available", "update_available");
        // This line no longer matches at this point, because "download-error" was already replaced
        // above. The key is completed by the "error-title" rule further down.
        jsonstr = jsonstr.Replace("download-error-title", "download_error_title");
        // Turns "update_available-title", left by the previous rule, into
        // "update_available_title".
        jsonstr = jsonstr.Replace("available-title", "available_title");

        // Rewrites prefixes only, so both the url and the md5 keys of each video index are
        // converted.
        jsonstr = jsonstr.Replace("video-0-", "video_0_");
        jsonstr = jsonstr.Replace("video-1-", "video_1_");
        jsonstr = jsonstr.Replace("video-2-", "video_2_");

        jsonstr = jsonstr.Replace("lanyard-checked-in", "lanyard_checked_in");
        jsonstr = jsonstr.Replace("auto-start-end", "auto_start_end");

        jsonstr = jsonstr.Replace("scan-mode", "scan_mode");
        // Generic suffix rule: any "-interval" in the text, such as in "refresh-interval", becomes
        // "_interval".
        jsonstr = jsonstr.Replace("-interval", "_interval");
        jsonstr = jsonstr.Replace("exposure-level-", "exposure_level_");
        // Also completes "download_error-title" into "download_error_title", besides the
        // error_title key of WifiMessage.
        jsonstr = jsonstr.Replace("error-title", "error_title");
        // Must precede the next line; otherwise "manual-connection" would match first and leave
        // "manual_connection-title".
        jsonstr = jsonstr.Replace("manual-connection-title", "manual_connection_title");
        jsonstr = jsonstr.Replace("manual-connection", "manual_connection");

        // Must follow the dat/xml rules: "marker-xml-md5" has already become "marker-xml_md5" and
        // ends here as "marker_xml_md5".
        jsonstr = jsonstr.Replace("marker-", "marker_");

        jsonstr = jsonstr.Replace("unveil-duration", "unveil_duration");

        return jsonstr;
    }
    #endregion //end modified request extracted
    #region A10 - A20
    /// <summary>
    /// Public entry points return as soon as the coroutine starts. Results arrive later, only
    /// through ServerAPIEvent and only on success.
    /// </summary>
    public void ServerAPI_A10(string uid, string os_type, string os_ver, string device_model, string topic_info, string push_token)
    {
        StartCoroutine(ServerA10(uid, os_type, os_ver, device_model, topic_info, push_token));
    }
    /// <summary>
    /// Also invoked by the handler on codes 301 or 302, with the uid stored in PlayerPrefs.
    /// </summary>
    public void ServerAPI_A20(string uid)
    {
        StartCoroutine(ServerA20(uid));
    }
    #endregion //A10 - A20
    #region S10 - S80
    /// <summary>
    /// Settings requests take no arguments; uid and token come from PlayerPrefs at the moment the
    /// request is built.
    /// </summary>
    public void ServerAPI_S10()
    {
        StartCoroutine(ServerS10());
    }
    public void ServerAPI_S20()
    {
        StartCoroutine(ServerS20());
    }
    public void ServerAPI_S30()
    {
        StartCoroutine(ServerS30());
    }
    public void ServerAPI_S40()
    {
        StartCoroutine(ServerS40());
    }
    public void ServerAPI_S41()
    {
        StartCoroutine(ServerS41());
    }
    public void ServerAPI_S50()
    {
        StartCoroutine(ServerS50());
    }
    public void ServerAPI_S60()
    {
        StartCoroutine(ServerS60());
    }
    public void ServerAPI_S70()
    {
        StartCoroutine(ServerS70());
    }
    public void ServerAPI_S80()
    {
        StartCoroutine(ServerS80());
    }
    #endregion // S10 - S80
    #region G20 - G70
    /// <summary>
    /// Arguments go straight into the form; an empty or null string is sent as given, with no check
    /// here.
    /// </summary>
    public void ServerAPI_G20(string firstname, string surname, string passcode)
    {
        StartCoroutine(ServerG20(firstname, surname, passcode));
    }
    public void ServerAPI_G60(string email)
    {
        StartCoroutine(ServerG60(email));
    }
    public void ServerAPI_G70(string email)
    {
        StartCoroutine(ServerG70(email));
    }
    #endregion //G20 - G70
    #region ASSETBUNDLE & TIMETABLE
    /// <summary>
    /// The reply arrives as status "assetbundle" carrying the content wrapper.
    /// </summary>
    public void ServerAPI_ASSETBUNDLE()
    {
        StartCoroutine(ServerAssetBundle());
    }
    public void ServerAPI_TIMETABLE()
    {
        StartCoroutine(ServerTimeTable());
    }
    #endregion //ASSETBUNDLE
    /// <summary>
    /// The reply arrives as status "camera" with both the parsed wrapper and the raw text.
    /// </summary>
    public void ServerAPI_CAMERA()
    {
        StartCoroutine(ServerCamera());
    }
}
