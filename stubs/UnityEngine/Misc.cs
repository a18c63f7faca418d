// Stand-in for Unity's player services: Time, Input, Screen, SystemInfo, Debug, Application and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Fixed answers stand in for the device: an Android phone with a 1080 by 1920 portrait screen.
    /// Time and Input change only through their internal methods.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, V = 118, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319 }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void Restart() { time = 0; deltaTime = 0; frameCount = 0; }
    }

    public class Gyroscope
    {
        public bool enabled;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool[] down = new bool[3], up = new bool[3];
        static bool releaseNext;
        public static Vector3 mousePosition { get; private set; }
        public static DeviceOrientation deviceOrientation { get; internal set; }
        public static Gyroscope gyro = new Gyroscope();
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// An unknown key name gives false here. Unity throws an ArgumentException for it.
        /// </summary>
        public static bool GetKeyDown(string name) { KeyCode k; return Enum.TryParse(name, true, out k) && keysDown.Contains(k); }
        /// <summary>
        /// Only button 0 is ever set, by Click, so any other button never reads as pressed in this
        /// stub.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }

        internal static void Click(Vector3 position)
        {
            mousePosition = position;
            down[0] = true;
            releaseNext = true;
        }
        internal static void EndFrame()
        {
            keysDown.Clear();
            up[0] = false;
            if (down[0]) { down[0] = false; return; }
            if (releaseNext) { releaseNext = false; up[0] = true; }
        }
        internal static void Clear()
        {
            keysDown.Clear();
            down = new bool[3]; up = new bool[3];
            releaseNext = false;
            deviceOrientation = DeviceOrientation.Portrait;
            gyro = new Gyroscope();
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
    }

    public static class SystemInfo
    {
        public static string deviceModel = "Stand-in Phone";
        public static string operatingSystem = "Android OS 9 / API-28";
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Print(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Host.Print("[error] " + message); }
        public static void LogException(Exception e) { Host.Print("[exception] " + e); }
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string version = "1.0";
        public static string persistentDataPath { get { string p = Path.Combine(Host.DataFolder, "files"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath { get { return Host.PackagePath ?? Path.Combine(Host.DataFolder, "base.apk"); } }
        public static string streamingAssetsPath { get { return "jar:file://" + dataPath + "!/assets"; } }
        /// <summary>
        /// Only prints the URL. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Host.Print("[open url] " + url);
        }
        /// <summary>
        /// Only sets a flag and prints. Unity ends the player.
        /// </summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
            Host.Print("[quit]");
        }
        /// <summary>An advertising-id stand-in: one id per install, kept in the data folder; answers on the next frame.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            string file = Path.Combine(Host.DataFolder, "advertising-id");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
            string id = File.ReadAllText(file);
            Host.Later(() => callback(id, true, ""));
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
