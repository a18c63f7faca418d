/*
 * Wraps Firebase Analytics behind a lazily created singleton. Static strings supply the category,
 * id and name values for select-content events and the keys for user properties. GetInstance
 * creates a GameObject carrying this component on first access, and Init keeps that object across
 * scene loads. LogEvent and SetUserProperty forward directly to the static Firebase API and keep
 * no state of their own.
 */
using UnityEngine;
using Firebase.Analytics;

public class UnpackFirebaseAnalytics : MonoBehaviour
{
    public static string ITEM_CATEGORY_INFO = "Info";
    public static string ITEM_CATEGORY_REGISTER = "Register";
    public static string ITEM_CATEGORY_VIDEO = "Video";
    public static string ITEM_CATEGORY_AR = "AR";

    public static string ITEM_ID_INFO_1 = "info-1";
    public static string ITEM_ID_INFO_2 = "info-2";
    public static string ITEM_ID_INFO_3 = "info-3";
    public static string ITEM_ID_REGISTER_1 = "register-1";
    public static string ITEM_ID_REGISTER_2 = "register-2";
    public static string ITEM_ID_REGISTER_3 = "register-3";
    public static string ITEM_ID_REGISTER_4 = "register-4";
    public static string ITEM_ID_VIDEO = "video-1";
    public static string ITEM_ID_AR_1_1 = "ar1-1";
    public static string ITEM_ID_AR_1_2 = "ar1-2";
    public static string ITEM_ID_AR_2_1 = "ar2-1";
    public static string ITEM_ID_AR_2_2 = "ar2-2";
    public static string ITEM_ID_AR_2_3 = "ar2-3";

    public static string ITEM_NAME_INFO_DDAY = "info-dday";
    public static string ITEM_NAME_INFO_DO = "info-do";
    public static string ITEM_NAME_INFO_LIVE = "info-live";
    public static string ITEM_NAME_REGISTER_READY = "register-Ready";
    public static string ITEM_NAME_REGISTER_FORM = "register-Form";
    public static string ITEM_NAME_REGISTER_QR = "register-QR";
    public static string ITEM_NAME_REGISTER_PP = "register-PP";
    public static string ITEM_NAME_VIDEO_LIST = "video-list";
    public static string ITEM_NAME_AR_QUAVILOR = "ar-quavilor";
    public static string ITEM_NAME_AR_GALAXY = "ar-galaxy";
    public static string ITEM_NAME_AR_WIFI = "ar-wifi";
    public static string ITEM_NAME_AR_UNVEIL = "ar-unveil";
    public static string ITEM_NAME_AR_S9 = "ar-s9";

    /// <summary>
    /// Keys passed as the content argument of SetUserProperty, each paired with a version value.
    /// </summary>
    public static string CONTENT_WIFI = "ar_wifi_version";
    public static string CONTENT_UNVEIL = "ar_unveil_version";
    public static string CONTENT_LANYARD = "ar_lanyard_version";

    private static UnpackFirebaseAnalytics _instance;
    public static UnpackFirebaseAnalytics GetInstance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed instance as null, so a new
            // object is built after the old one is destroyed.
            if (_instance == null)
            {
                GameObject go = new GameObject(nameof(UnpackFirebaseAnalytics));
                _instance = go.AddComponent<UnpackFirebaseAnalytics>();
            }
            return _instance;
        }
    }

    public void Init()
    {
        // Without this call, the object is destroyed on the next scene load and GetInstance builds
        // a fresh one.
        DontDestroyOnLoad(this);
    }

    public void LogEvent(string itemCategory, string itemId, string itemName)
    {
        // Every event is logged under the same select-content event type and is told apart only by
        // its three item parameters.
        FirebaseAnalytics.LogEvent(
            FirebaseAnalytics.EventSelectContent,
            new Parameter(FirebaseAnalytics.ParameterItemCategory, itemCategory),
            new Parameter(FirebaseAnalytics.ParameterItemId, itemId),
            new Parameter(FirebaseAnalytics.ParameterItemName, itemName));
    }

    public void SetUserProperty(string content, string version)
    {
        FirebaseAnalytics.SetUserProperty(content, version);
    }

}
