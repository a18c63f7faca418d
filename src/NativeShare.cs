/*
 * Captures screenshots on Android and then either saves a copy to a public media folder or hands
 * the image to a share chooser; it also shows native alert dialogs. Both capture paths delete the
 * old file, request a capture into persistent storage, and poll until the file appears before
 * using it. Saving also loads the PNG into a sprite shown in shotimage and records LastSavePath,
 * which OpenGallery later passes to the Java helper held in the lazily created static AJC. Dialogs
 * are built on the Android UI thread, and their buttons call back through AndroidJavaProxy
 * listeners.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;

public class NativeShare : MonoBehaviour
{
    private const string MediaStoreImagesMediaClass = "android.provider.MediaStore$Images$Media";

    public Text debugtext;
    public Image shotimage;
    public string ScreenshotName = "screenshot.png";
    public string LastSavePath = string.Empty;
    private Sprite lastShot;

    private static AndroidJavaClass m_ajc = null;
    /// <summary>
    /// Created on first use and then shared by every static helper that calls into the Java plugin.
    /// </summary>
    private static AndroidJavaClass AJC
    {
        get
        {
            if (m_ajc == null)
            {
                m_ajc = new AndroidJavaClass("com.binaryworks.dev.nativegallerysave.NativeGallerySave");
            }
            return m_ajc;
        }
    }

    public void SaveScreenshot()
    {
        var screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
        // The old file must be removed first; otherwise the polling coroutine would find the
        // previous screenshot and read it before the new capture is written.
        if (File.Exists(screenShotPath))
            File.Delete(screenShotPath);
        // On mobile a bare file name is written under the persistent data path, which is the path
        // built above.
        ScreenCapture.CaptureScreenshot(ScreenshotName);
        StartCoroutine(delayedSave(screenShotPath));
    }

    //Even with Application.CaptureScreenshot there is a frame delay, thus the Coroutine.
    IEnumerator delayedSave(string screenShotPath)
    {
        // Checks every 0.05 s; if the capture never produces the file, the loop keeps waiting.
        while (!File.Exists(screenShotPath))
        {
            yield return new WaitForSeconds(.05f);
        }

        // Waits half a second more so the file has finished being written, not just created.
        yield return new WaitForSeconds(.5f);

        byte[] file = File.ReadAllBytes(screenShotPath);
        Texture2D tex = new Texture2D(2, 2);//this is just so that the image isn't too small
        tex.LoadImage(file);
        var rect = new Rect(0, 0, tex.width, tex.height);
        // cache the last screenshot into a sprite we could use later for something like sharing the message or save the screenshot
        var sp = Sprite.Create(tex, rect, new Vector2(.5f, .5f));
        // The previous shot's sprite and texture are released before the new one replaces them.
        if (lastShot) { Destroy(lastShot.texture); Destroy(lastShot); }
        lastShot = sp;
        shotimage.sprite = sp;
        // SaveImage copies the screenshot file on disk, not this sprite.
        SaveImage();
    }

    public void ShareScreenshotWithText(string text)
    {
        var screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
        if (File.Exists(screenShotPath))
            File.Delete(screenShotPath);
        ScreenCapture.CaptureScreenshot(ScreenshotName);
        StartCoroutine(delayedShare(screenShotPath, text));
    }

    IEnumerator delayedShare(string screenShotPath, string text)
    {
        // Waits for the file to exist, then half a second more, as delayedSave does, so the PNG is
        // complete before it is shared.
        while (!File.Exists(screenShotPath))
        {
            yield return new WaitForSeconds(.05f);
        }

        yield return new WaitForSeconds(.5f);

        Share(text, screenShotPath, string.Empty, string.Empty);
    }

    /// <summary>
    /// Opens the store listing through the market: URI scheme.
    /// </summary>
    public void GoAppStore()
    {
        Application.OpenURL("market://details?id=com.sec.galaxy.unpacked");
    }



    public void ShowErrorAlert(string title, string message)
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        // Android dialogs must be built on the UI thread, while this method runs on Unity's
        // thread.
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject AlertDialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
            AlertDialog.Call<AndroidJavaObject>("setTitle", title);
            AlertDialog.Call<AndroidJavaObject>("setMessage", message);
            // Because the dialog is not cancelable, it closes only through its buttons.
            AlertDialog.Call<AndroidJavaObject>("setCancelable", false);
            AlertDialog.Call<AndroidJavaObject>("setPositiveButton", "OK", new PositiveButtonListener(this));

            AndroidJavaObject dialog = AlertDialog.Call<AndroidJavaObject>("create");
            dialog.Call("show");
        }));
    }

    /// <summary>
    /// OK is wired to open the store listing and CANCEL to quit the app.
    /// </summary>
    public void ShowUpdateAlert(string title, string message)
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject AlertDialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);
            AlertDialog.Call<AndroidJavaObject>("setTitle", title);
            AlertDialog.Call<AndroidJavaObject>("setMessage", message);
            AlertDialog.Call<AndroidJavaObject>("setCancelable", false);
            AlertDialog.Call<AndroidJavaObject>("setPositiveButton", "OK", new StoreButtonListener(this));
            AlertDialog.Call<AndroidJavaObject>("setNegativeButton", "CANCEL", new QuitButtonListener(this));

            AndroidJavaObject dialog = AlertDialog.Call<AndroidJavaObject>("create");
            dialog.Call("show");
        }));
    }

    /// <summary>
    /// Implements the Java click-listener interface; onClick's name and parameters must match the
    /// Java method for the callback to reach it.
    /// </summary>
    private class QuitButtonListener : AndroidJavaProxy
    {
        NativeShare mDialog = null;
        public QuitButtonListener(NativeShare d) : base("android.content.DialogInterface$OnClickListener")
        {
            this.mDialog = d;
        }
        public void onClick(AndroidJavaObject obj, int value)
        {
            Application.Quit();
        }
    }

    private class PositiveButtonListener : AndroidJavaProxy
    {
        NativeShare mDialog = null;
        public PositiveButtonListener(NativeShare d) : base("android.content.DialogInterface$OnClickListener")
        {
            this.mDialog = d;
        }
        /// <summary>
        /// Does nothing, so OK only closes the dialog.
        /// </summary>
        public void onClick(AndroidJavaObject obj, int value)
        {
        }
    }

    private class StoreButtonListener : AndroidJavaProxy
    {
        NativeShare mDialog = null;
        public StoreButtonListener(NativeShare d) : base("android.content.DialogInterface$OnClickListener")
        {
            this.mDialog = d;
        }
        public void onClick(AndroidJavaObject obj, int value)
        {
            Application.OpenURL("market://details?id=com.sec.galaxy.unpacked");
        }
    }

    public void SaveImage()
    {
        StartCoroutine(SaveImageAndroid());
    }

    IEnumerator SaveImageAndroid()
    {
        // Screenshot
        yield return new WaitForEndOfFrame();
        // The folder path comes from the Java plugin.
        String myFolderLocation = GetSavePath("Unpacked2018");
        // Save screenshot
        String myFilename = "Unpacked2018-";
        // A timestamp down to ten-thousandths of a second keeps each saved name distinct, which
        // matters because File.Copy throws if the target already exists.
        String timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmssffff");
        String myScreenshotLocation = myFolderLocation + myFilename + timestamp + ".png";
        // Recorded before the copy, so OpenGallery uses this path even if the copy below throws.
        LastSavePath = myScreenshotLocation;
        if (!System.IO.Directory.Exists(myFolderLocation))
        {
            System.IO.Directory.CreateDirectory(myFolderLocation);
        }

        var screenShotPath = Application.persistentDataPath + "/" + ScreenshotName;
        // Copies rather than moves the file, so the private screenshot stays available for
        // sharing.
        System.IO.File.Copy(screenShotPath, myScreenshotLocation);

        AndroidJavaClass classPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject objActivity = classPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass classUri = new AndroidJavaClass("android.net.Uri");
        // MEDIA_SCANNER_SCAN_FILE with a file URI asks the media scanner to index the copy, so it
        // shows up in the gallery.
        AndroidJavaObject objIntent = new AndroidJavaObject("android.content.Intent", new object[2]
        {
            "android.intent.action.MEDIA_SCANNER_SCAN_FILE", classUri.CallStatic<AndroidJavaObject>("parse", "file://" + myScreenshotLocation)
        });
        objActivity.Call("sendBroadcast", objIntent);

    }

    private static string GetSavePath(string directoryName )
    {
        return AJC.CallStatic<string>("GetMediaPath", directoryName);
    }

    /// <summary>
    /// Asks the plugin to turn a file path into a content URI string, with the current activity as
    /// context; the Java wrappers are disposed after the call.
    /// </summary>
    private static string GetFileUri(string filepath) // Filepath should be: "file:///sdcard/image.png"
    {
        string uriPath = string.Empty;

        using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                uriPath = AJC.CallStatic<String>("GetContentUri", currentActivity, filepath);
            }
        }
        return uriPath;
    }

    private static void OpenNativeGallery(string filepath)
    {
        using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                AJC.CallStatic("CallImageGalleryPhoto", currentActivity, filepath);
            }
        }
    }

    public void OpenGallery()
    {
        // LastSavePath keeps its initial value until a save has run.
        debugtext.text = LastSavePath;
        OpenNativeGallery(LastSavePath);
    }

    /// <summary>
    /// Builds an ACTION_SEND intent typed image/png, with the image as EXTRA_STREAM and shareText
    /// as EXTRA_TEXT. It then launches the intent through a chooser titled with subject.
    /// </summary>
    public void Share(string shareText, string imagePath, string url,
          string subject = "")
    {

        AndroidJavaClass intentClass =
                  new AndroidJavaClass("android.content.Intent");

        AndroidJavaObject intentObject =
                        new AndroidJavaObject("android.content.Intent");

        intentObject.Call<AndroidJavaObject>("setAction",
                      intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass =
                       new AndroidJavaClass("android.net.Uri");

        // A content URI from the gallery plugin: a file URI to private storage cannot be shared.
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>(
                              "parse", GetFileUri("file://" + imagePath));

        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("setType", "image/png");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = UnityPlayer.
        GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, subject);
        currentActivity.Call("startActivity", chooser);
    }
}
