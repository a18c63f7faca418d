/*
 * Opens an Android ACTION_VIEW intent for the device's internal image media store, typed as JPEG,
 * from Unity's current activity; the iOS entry point has no body.
 */
using UnityEngine;

public class OpenGallery {

    public static void OpenAndroidGallery()
    {
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        // Each Intent setter used here returns the Intent itself, which is why they are called
        // with an AndroidJavaObject return type.
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));
        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "content://media/internal/images/media");  // URI  기기  생성된  Media  가져오기
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("setType", "image/jpeg"); // 데이터  타입  설정
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        // AndroidJavaClass and AndroidJavaObject talk to the Java runtime, so this method is meant
        // to run in an Android player.
        currentActivity.Call("startActivity", intentObject); 
    }
    public static void OpenIOSGallery()
    {
    }
}
