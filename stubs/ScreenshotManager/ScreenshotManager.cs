// Stand-in for the ScreenshotManager plugin: captures the screen as ScreenCapture does and saves it into a gallery album.
using System;
using System.IO;
using UnityEngine;

public static class ScreenshotManager
{
    public static event Action<Texture2D> OnScreenshotTaken;
    public static event Action<string> OnScreenshotSaved;

    static ScreenshotManager()
    {
        Host.OnReset += () =>
        {
            OnScreenshotTaken = null;
            OnScreenshotSaved = null;
        };
    }

    // On the next frame: a blank capture of the screen (or of screenArea) is raised, then written as a PNG into <data folder>/Gallery/<album>.
    public static void SaveScreenshot(string fileName, string albumName = "MyScreenshots", string fileType = "jpg", Rect screenArea = default(Rect))
    {
        Host.Later(() =>
        {
            if (screenArea.width <= 0 || screenArea.height <= 0) screenArea = new Rect(0, 0, Screen.width, Screen.height);
            Texture2D image = new Texture2D((int)screenArea.width, (int)screenArea.height);
            image.ReadPixels(screenArea, 0, 0);
            if (OnScreenshotTaken != null) OnScreenshotTaken(image);
            string folder = Path.Combine(Host.DataFolder, "Gallery", albumName);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "." + fileType);
            File.WriteAllBytes(path, image.EncodeToPNG());
            Host.Print("[gallery] saved " + path);
            if (OnScreenshotSaved != null) OnScreenshotSaved(path);
        });
    }

    public static void OpenGallery() { Host.Print("[gallery] open"); }
}
