// Stand-in for the Android side reached through AndroidJavaClass: the Unity activity, alert dialogs, intents, URIs and the gallery plugin.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Android.com.unity3d.player
{
    public static class UnityPlayer
    {
        public static android.app.Activity currentActivity = new android.app.Activity();

        // Delivers the message on the next frame to the active GameObject of that name, as Unity does on its main thread.
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Host.Later(() =>
            {
                GameObject go = GameObject.Find(gameObjectName);
                if (go != null) go.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}

namespace Android.android.app
{
    public class Activity
    {
        public static string GalleryPath { get { return Path.Combine(Host.DataFolder, "Gallery"); } }

        /// <summary>
        /// Runs the runnable at once on the calling thread. Android posts it to the UI thread when
        /// it is called from another thread.
        /// </summary>
        public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }
        /// <summary>
        /// Only "wifi" gives a service in this stub, and every other name gives null, unlike
        /// Android, which returns the system service for each known name.
        /// </summary>
        public object getSystemService(string name) { return name == "wifi" ? new net.wifi.WifiManager() : null; }
        public Activity getApplicationContext() { return this; }
        /// <summary>
        /// Only logs the intent, whereas Android's startActivity would launch an activity.
        /// </summary>
        public void startActivity(content.Intent intent) { Host.Print("[start activity] " + intent); }
        public void sendBroadcast(content.Intent intent) { Host.Print("[broadcast] " + intent); }
        public string getGalleryPath() { return GalleryPath; }

        public bool moveTaskToBack(bool nonRoot)
        {
            Host.Print("[app moved to background]");
            return true;
        }
    }

    // The shown dialogs, the last on top; the player's "dialog BUTTON" presses a button of the top one.
    public class AlertDialog
    {
        public static List<AlertDialog> Shown = new List<AlertDialog>();
        readonly Builder b;

        static AlertDialog()
        {
            Host.OnReset += () => Shown.Clear();
        }

        AlertDialog(Builder builder) { b = builder; }

        public static AlertDialog Current { get { return Shown.LastOrDefault(); } }
        public string Title { get { return b.title; } }
        public string Message { get { return b.message; } }

        public void show()
        {
            Shown.Remove(this);
            Shown.Add(this);
            Host.Print("[dialog] " + this);
        }

        public void dismiss() { Shown.Remove(this); }

        public override string ToString()
        {
            return b.title + " / " + b.message + " /" + (b.yes == null ? "" : " [" + b.yes + "]") + (b.no == null ? "" : " [" + b.no + "]");
        }

        // Dismisses the top dialog and calls the listener of the button with that text (BUTTON_POSITIVE -1, BUTTON_NEGATIVE -2).
        public static bool Press(string buttonText)
        {
            AlertDialog d = Current;
            if (d == null) return false;
            bool yes = string.Equals(buttonText, d.b.yes, System.StringComparison.OrdinalIgnoreCase);
            if (!yes && !string.Equals(buttonText, d.b.no, System.StringComparison.OrdinalIgnoreCase)) return false;
            d.dismiss();
            AndroidJavaProxy listener = yes ? d.b.onYes : d.b.onNo;
            if (listener != null) listener.Invoke("onClick", new object[] { d, yes ? -1 : -2 });
            return true;
        }

        public class Builder
        {
            internal string title, message, yes, no;
            internal AndroidJavaProxy onYes, onNo;

            public Builder(Activity context)
            {
            }

            public Builder setTitle(string text) { title = text; return this; }
            public Builder setMessage(string text) { message = text; return this; }
            /// <summary>
            /// The flag is ignored. Dialogs here close only through Press or dismiss, never by back
            /// or an outside tap as a cancelable Android dialog would.
            /// </summary>
            public Builder setCancelable(bool value) { return this; }
            public Builder setPositiveButton(string text, AndroidJavaProxy listener) { yes = text; onYes = listener; return this; }
            public Builder setNegativeButton(string text, AndroidJavaProxy listener) { no = text; onNo = listener; return this; }
            public AlertDialog create() { return new AlertDialog(this); }
        }
    }
}

namespace Android.android.content
{
    public class Intent
    {
        public const string ACTION_VIEW = "android.intent.action.VIEW";
        public const string ACTION_SEND = "android.intent.action.SEND";
        public const string EXTRA_STREAM = "android.intent.extra.STREAM";
        public const string EXTRA_TEXT = "android.intent.extra.TEXT";
        string action, type;
        net.Uri data;
        Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action, net.Uri uri)
        {
            this.action = action;
            data = uri;
        }

        public Intent setAction(string value) { action = value; return this; }
        public Intent setType(string value) { type = value; return this; }
        public Intent putExtra(string name, string value) { extras[name] = value; return this; }
        public Intent putExtra(string name, net.Uri value) { extras[name] = value; return this; }

        public static Intent createChooser(Intent target, string title)
        {
            Intent chooser = new Intent("android.intent.action.CHOOSER", null);
            chooser.extras["android.intent.extra.INTENT"] = target;
            chooser.extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        public override string ToString()
        {
            return "Intent { act=" + action + (data == null ? "" : " dat=" + data) + (type == null ? "" : " typ=" + type)
                + (extras.Count == 0 ? "" : " extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}") + " }";
        }
    }
}

namespace Android.android.net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return text; }
    }
}

namespace Android.com.binaryworks.dev.nativegallerysave
{
    public static class NativeGallerySave
    {
        public static string GetMediaPath(string directoryName) { return Path.Combine(android.app.Activity.GalleryPath, directoryName) + Path.DirectorySeparatorChar; }
        public static string GetContentUri(android.app.Activity context, string filepath) { return "content://media/external/images/media/" + Path.GetFileName(filepath); }
        public static void CallImageGalleryPhoto(android.app.Activity context, string filepath) { Host.Print("[gallery] open " + filepath); }
    }
}
