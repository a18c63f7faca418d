using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CaptureSaver : MonoBehaviour
{
    public Camera captureCamera;
    public Texture2D _screenshot;

    private void Start()
    {
        _screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
    }

    void OnDestroy()
    {
        if (_screenshot)
            Destroy(_screenshot);

        _screenshot = null;
    }

    public void SaveCapture()
    {
        StartCoroutine(saveRenderTexture());
    }

    IEnumerator saveRenderTexture()
    {
        yield return new WaitForEndOfFrame();

        if (captureCamera == null)
            captureCamera = Camera.main;

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
        captureCamera.targetTexture = rt;
        captureCamera.Render();

        RenderTexture.active = rt;
        if (_screenshot.width != Screen.width || _screenshot.height != Screen.height)
            _screenshot.Resize(Screen.width, Screen.height);
        _screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);

        RenderTexture.active = null;
        captureCamera.targetTexture = null;

        Destroy(rt);
        StartCoroutine(Encode(_screenshot));

        yield return 0;
    }

    IEnumerator Encode(Texture2D texture)
    {
        yield return 0;
#if UNITY_ANDROID
        AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityObj = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

        try
        {
            string path = unityObj.Call<string>("getGalleryPath");
            StartCoroutine(SaveExisting(texture.EncodeToPNG(), path, "Lormevel", true));
        }
        catch (Exception e) { UnityEngine.Debug.LogError(e); }
#endif    
    }

    IEnumerator SaveExisting(byte[] bytes, string galleryPath, string folder, bool callback = false)
    {
        yield return 0;

        string filename = DateTime.Now.ToString("yyyyMMddHHmmssffff");
        if (!Directory.Exists(galleryPath + "/Camera/" + folder))
        {
            Directory.CreateDirectory(galleryPath + "/Camera/" + folder);
        }
        string path = galleryPath + "/Camera/" + folder + "/" + filename + ".png";
        File.WriteAllBytes(path, bytes);

        // 갤러리 반영을 위해 추가
        AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject objActivity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass classUri = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject objIntent = new AndroidJavaObject("android.content.Intent", new object[] { "android.intent.action.MEDIA_SCANNER_SCAN_FILE", classUri.CallStatic<AndroidJavaObject>("parse", "file://" + path) });
        objActivity.Call("sendBroadcast", objIntent);
    }

    public void OpenGallery()
    {
        UnityEngine.Debug.Log("OpenAndroidGallery");  // 이 함수로 로그를 출력해주니 이 문자열이 콘솔에 출력됨
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "content://media/internal/images/media");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);

        intentObject.Call<AndroidJavaObject>("setType", "image/jpeg");

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }
}
