// Stand-in for the Vuforia AR SDK: no device camera or tracker; the host reports what the camera sees through Tracking.SetStatus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Vuforia
{
    // The AR camera's behaviour: the frame after it is enabled Vuforia starts and the started callbacks run.
    public class VuforiaBehaviour : MonoBehaviour
    {
        public static VuforiaBehaviour Instance { get { return FindObjectOfType<VuforiaBehaviour>(); } }

        void Update()
        {
            if (VuforiaARController.Instance.started) return;
            Host.Print("[vuforia] started");
            VuforiaARController.Instance.Start();
        }

        void OnDisable()
        {
            if (!VuforiaARController.Instance.started) return;
            VuforiaARController.Instance.started = false;
            Host.Print("[vuforia] stopped");
        }
    }

    public class VuforiaARController
    {
        public static VuforiaARController Instance = new VuforiaARController();
        internal bool started;
        List<Action> callbacks = new List<Action>();

        static VuforiaARController()
        {
            Host.OnReset += () => Instance = new VuforiaARController();
        }

        // As in Vuforia, a callback registered while running is called at once.
        public void RegisterVuforiaStartedCallback(Action callback)
        {
            callbacks.Add(callback);
            if (started) callback();
        }

        public void UnregisterVuforiaStartedCallback(Action callback)
        {
            callbacks.Remove(callback);
        }

        internal void Start()
        {
            started = true;
            callbacks.RemoveAll(c => c.Target is Object && !(Object)c.Target);
            foreach (Action c in callbacks.ToArray()) c();
        }
    }

    public static class VuforiaRuntimeUtilities
    {
        /// <summary>
        /// Both do nothing in this stub, while Vuforia's DisableSleepMode keeps the screen awake
        /// and ResetSleepMode restores the system setting.
        /// </summary>
        public static void DisableSleepMode() { }
        public static void ResetSleepMode() { }
    }

    // Every call is recorded in Calls and printed.
    public class CameraDevice
    {
        public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }
        public enum CameraDeviceMode { MODE_DEFAULT = -1, MODE_OPTIMIZE_SPEED = -2, MODE_OPTIMIZE_QUALITY = -3 }
        public enum DataType { TypeString, TypeInt64, TypeFloat, TypeBool, TypeDataRange, TypeUnknown }

        public struct CameraField
        {
            public string Key;
            public DataType Type;
        }

        public static CameraDevice Instance = new CameraDevice();
        public List<string> Calls = new List<string>();
        public bool Torch;
        Dictionary<string, string> fields = new Dictionary<string, string> { { "focus-mode", "continuous-picture" }, { "whitebalance", "auto" } };

        static CameraDevice()
        {
            Host.OnReset += () => Instance = new CameraDevice();
        }

        bool Record(string call, bool result = true)
        {
            Calls.Add(call);
            Host.Print("[camera] " + call);
            // Every camera call reports success here, and only SetField can fail (for an unknown
            // key), while the real device returns false for a mode or setting it does not support.
            return result;
        }

        public bool SetFlashTorchMode(bool on) { Torch = on; return Record("SetFlashTorchMode(" + on + ")"); }
        public bool SetFocusMode(FocusMode mode) { return Record("SetFocusMode(" + mode + ")"); }
        public bool Init(CameraDirection direction) { return Record("Init(" + direction + ")"); }
        public bool Deinit() { return Record("Deinit()"); }
        public bool Start() { return Record("Start()"); }
        public bool SelectVideoMode(CameraDeviceMode mode) { return Record("SelectVideoMode(" + mode + ")"); }

        public bool SetField(string key, string value)
        {
            bool known = fields.ContainsKey(key);
            if (known) fields[key] = value;
            return Record("SetField(" + key + ", " + value + ")", known);
        }

        public IEnumerable<CameraField> GetCameraFields() { return fields.Keys.Select(k => new CameraField { Key = k, Type = DataType.TypeString }).ToArray(); }
        public bool GetField(string key, out string value) { return fields.TryGetValue(key, out value); }
    }

    public class Tracker
    {
    }

    public class TrackerManager
    {
        public static TrackerManager Instance = new TrackerManager();
        ObjectTracker objectTracker = new ObjectTracker();
        StateManager stateManager = new StateManager();

        static TrackerManager()
        {
            Host.OnReset += () => Instance = new TrackerManager();
        }

        public T GetTracker<T>() where T : Tracker { return objectTracker as T; }
        public StateManager GetStateManager() { return stateManager; }
    }

    public class StateManager
    {
        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() { return Object.FindObjectsOfType<TrackableBehaviour>(); }
    }

    public class ObjectTracker : Tracker
    {
        List<DataSet> dataSets = new List<DataSet>();

        public DataSet CreateDataSet()
        {
            DataSet d = new DataSet();
            dataSets.Add(d);
            return d;
        }

        // The first activation makes a GameObject with an ImageTargetBehaviour for each target, named like the target.
        public bool ActivateDataSet(DataSet dataSet)
        {
            if (dataSet.targets == null) return false;
            dataSet.active = true;
            if (dataSet.made) return true;
            dataSet.made = true;
            foreach (string name in dataSet.targets)
            {
                ImageTargetBehaviour t = new GameObject(name).AddComponent<ImageTargetBehaviour>();
                t.TrackableName = name;
                t.dataSet = dataSet;
            }
            Host.Print("[vuforia] data set " + Path.GetFileName(dataSet.Path) + " active: " + string.Join(", ", dataSet.targets));
            return true;
        }

        public bool DeactivateDataSet(DataSet dataSet)
        {
            dataSet.active = false;
            return true;
        }

        public IEnumerable<DataSet> GetDataSets() { return dataSets.ToArray(); }
    }

    // A name without ".xml" means QCAR/<name>.xml in the shipped StreamingAssets; a path ending in ".xml" is that file (under streamingAssetsPath: the shipped one).
    public class DataSet
    {
        internal List<string> targets;
        internal bool active, made;
        public string Path { get; private set; }

        static string Resolve(string path)
        {
            return path.EndsWith(".xml") ? Host.LocalPath(path) : System.IO.Path.Combine(Host.StreamingAssetsFolder, "QCAR", path + ".xml");
        }

        public static bool Exists(string path) { return File.Exists(Resolve(path)); }

        public bool Load(string path)
        {
            string file = Resolve(path);
            if (!File.Exists(file)) return false;
            // Only the xml is read and only its ImageTarget names are kept, so no .dat file is
            // needed, while Vuforia also loads the .dat beside the xml.
            targets = Regex.Matches(File.ReadAllText(file), "<ImageTarget\\b[^>]*?\\bname=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            Path = file;
            return true;
        }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND = -1, NO_POSE, LIMITED, DETECTED, TRACKED, EXTENDED_TRACKED }

        public string TrackableName { get; set; } = "";
        public Status CurrentStatus { get; private set; }
        internal DataSet dataSet;
        List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        // As in Vuforia, a new handler is told the current status at once.
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
            handler.OnTrackableStateChanged(Status.NO_POSE, CurrentStatus);
        }

        internal void SetStatus(Status status)
        {
            Status previous = CurrentStatus;
            CurrentStatus = status;
            foreach (ITrackableEventHandler h in handlers.ToArray()) if (!(h is Object) || (Object)h) h.OnTrackableStateChanged(previous, status);
        }
    }

    public class ObjectTarget
    {
        /// <summary>
        /// Always succeeds and changes nothing, so a lost target is never kept as EXTENDED_TRACKED
        /// unless the host reports that status.
        /// </summary>
        public bool StartExtendedTracking() { return true; }
    }

    public class ImageTarget : ObjectTarget
    {
    }

    public class ImageTargetBehaviour : TrackableBehaviour
    {
        ImageTarget target;
        public ImageTarget ImageTarget { get { return target ?? (target = new ImageTarget()); } }
    }

    public class TurnOffBehaviour : MonoBehaviour
    {
    }

    // The host's camera: the player's "see NAME" / "lose NAME".
    public static class Tracking
    {
        // Sets the status of the live trackables of that name and calls their handlers. Nothing is seen while Vuforia is stopped.
        public static void SetStatus(string targetName, TrackableBehaviour.Status status)
        {
            if (!VuforiaARController.Instance.started) return;
            TrackableBehaviour[] found = Object.FindObjectsOfType<TrackableBehaviour>().Where(t => t.TrackableName == targetName && (t.dataSet == null || t.dataSet.active)).ToArray();
            foreach (TrackableBehaviour t in found) t.SetStatus(status);
        }
    }
}
