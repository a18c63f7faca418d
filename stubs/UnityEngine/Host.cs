// Stand-in for the Unity player loop: life cycle calls, coroutines, frames, game time, scenes and the host's controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static string DataFolder = Path.Combine(Path.GetTempPath(), "event-rsvp-player");
        public static string StreamingAssetsFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        public static Action<string> Output = Console.WriteLine;
        public static event Action OnReset;
        public static event Action OnFrame;
        public static bool QuitRequested;
        public static string PackagePath;
        public static void Print(string line) { Output(line); }
        public static void RegisterPrefab(string name, GameObject prefab) { Prefabs[name] = prefab; }

        /// <summary>The file a path or url names: under Application.streamingAssetsPath the shipped StreamingAssets file, a file:// url its path.</summary>
        internal static string LocalPath(string url)
        {
            string jar = Application.streamingAssetsPath + "/";
            if (url.StartsWith(jar, StringComparison.Ordinal)) return Path.Combine(StreamingAssetsFolder, url.Substring(jar.Length));
            return url.StartsWith("file://", StringComparison.Ordinal) ? url.Substring(7) : url;
        }

        static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static List<Coroutine> routines = new List<Coroutine>();
        static List<Action> later = new List<Action>();
        static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static List<Invocation> invokes = new List<Invocation>();
        static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Dictionary<int, string> scenes = new Dictionary<int, string>();
        static List<KeyValuePair<string, AsyncOperation>> sceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
        static string singleLoad;
        static List<GameObject> building;
        static int nextScene = 1;
        internal static int activeScene;
        internal const int KeptScene = -1;
        static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        class Invocation { public MonoBehaviour target; public string method; public float at; public float repeat; }

        // ---- host controls ----
        public static void RegisterScene(string name, Action builder) { builders[name] = builder; }
        public static void Later(Action action) { later.Add(action); }

        /// <summary>Destroys every object and forgets all engine state; the data folder becomes the given one.</summary>
        public static void Reset(string dataFolder)
        {
            // OnDestroy may make new objects (singleton look-ups): those go too.
            while (objects.Any(g => !g.destroyed && g.transform.parent == null))
                foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null && !go.destroyed) DestroyNow(go);
            objects.Clear(); pendingStart.Clear(); routines.Clear(); later.Clear(); doomed.Clear(); invokes.Clear();
            builders.Clear(); scenes.Clear(); sceneLoads.Clear(); Prefabs.Clear();
            singleLoad = null; building = null; activeScene = 0; QuitRequested = false;
            Time.Restart();
            Input.Clear();
            if (dataFolder != null) DataFolder = dataFolder;
            Directory.CreateDirectory(DataFolder);
            if (OnReset != null) OnReset();
        }

        /// <summary>Loads a scene at once, as the player does at start.</summary>
        public static void Start(string scene)
        {
            singleLoad = scene;
            ProcessSceneLoads();
        }

        /// <summary>Runs one frame of dt game seconds.</summary>
        public static void Step(float dt = 1f / 30f)
        {
            Networking.WebRequests.WaitAll(5000);
            Time.Advance(dt);
            foreach (Action a in later.ToArray()) { later.Remove(a); Safe(a); }
            foreach (MonoBehaviour mb in pendingStart.ToArray())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled || mb.started) continue;
                pendingStart.Remove(mb);
                mb.started = true;
                object r = Call(mb, "Start");
                if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r);
            }
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            if (OnFrame != null) OnFrame();
            ResumeRoutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            foreach (Invocation inv in invokes.ToArray())
            {
                if (Time.time < inv.at) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                if (!inv.target.destroyed) CallMethod(inv.target, inv.method, null, false);
            }
            ResumeRoutines(true);
            foreach (KeyValuePair<Object, float> d in doomed.ToArray())
            {
                if (d.Value > Time.time) continue;
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
            ProcessSceneLoads();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds or maxSeconds of game time pass; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float dt = 1f / 30f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step(dt);
            }
            return true;
        }

        public static void Wait(float seconds, float dt = 1f / 30f)
        {
            float end = Time.time + seconds - dt / 2;
            while (Time.time < end) Step(dt);
        }

        public static void Click(float x, float y) { Input.Click(new Vector3(x, y, 0)); }
        public static void Key(KeyCode key) { Input.keysDown.Add(key); }
        public static void Orient(DeviceOrientation o) { Input.deviceOrientation = o; }
        public static void Pause(bool pause)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken) CallMethod(mb, "OnApplicationPause", pause, true, false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken) CallMethod(mb, "OnApplicationFocus", !pause, true, false);
        }
        /// <summary>Calls OnGUI on the active behaviours, as drawing the screen does.</summary>
        public static void DrawGUI() { foreach (MonoBehaviour mb in Behaviours()) if (mb.isActiveAndEnabled) Call(mb, "OnGUI"); }

        /// <summary>Makes a hierarchy an asset: it leaves the live objects and only its clones run.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.SetActive(true);
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.isAsset = true;
                objects.Remove(t.gameObject);
                foreach (Component c in t.gameObject.components) if (c is MonoBehaviour) pendingStart.Remove((MonoBehaviour)c);
            }
            return go;
        }

        public static IEnumerable<GameObject> Live() { return objects.Where(o => !o.destroyed).ToArray(); }
        public static IEnumerable<string> SceneNames() { return scenes.Values.ToArray(); }
        public static string PathOf(GameObject go) { return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name; }

        // ---- objects ----
        internal static void Register(GameObject go)
        {
            go.sceneHandle = activeScene;
            if (building != null) building.Add(go);
            objects.Add(go);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
            return list;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (go.transform.GetType() == type) return go.transform;
                RectTransform rt = new RectTransform();
                rt.go = go;
                Transform old = go.transform;
                rt.CopyFrom(old);
                Transform p = old.parent;
                int index = old.GetSiblingIndex();
                rt.children = old.children;
                foreach (Transform c in rt.children) c.parentTransform = rt;
                old.SetParent(null, false);
                go.components[0] = rt;
                if (p != null) { rt.SetParent(p, false); rt.SetSiblingIndex(index); }
                return rt;
            }
            Component comp = (Component)Activator.CreateInstance(type, true);
            comp.go = go;
            FillSerialized(comp);
            go.components.Add(comp);
            if (building == null && !go.isAsset && go.activeInHierarchy) Wake(comp);
            return comp;
        }

        /// <summary>The serializer's defaults: serialized strings, arrays, lists and serializable classes are never null.</summary>
        static void FillSerialized(Component c)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
                }
            }
        }

        static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.isEnabled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                Call(mb, "OnEnable");
                if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
            }
        }

        static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) Wake(c);
            foreach (Transform t in go.transform.children.ToArray()) WakeTree(t.gameObject);
        }

        static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                StopCoroutines(mb, r => true);
                if (mb.awoken && mb.isEnabled) Call(mb, "OnDisable");
            }
            foreach (Transform t in go.transform.children.ToArray()) if (t.gameObject.active) Sleep(t.gameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool was = go.activeInHierarchy;
            go.active = value;
            if (go.isAsset || building != null && building.Contains(go)) return;
            if (!was && go.activeInHierarchy) WakeTree(go);
            else if (was && !go.activeInHierarchy) { go.active = true; Sleep(go); go.active = false; }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.isEnabled == value) return;
            b.isEnabled = value;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.awoken || b.go == null || !b.go.activeInHierarchy || b.go.isAsset) return;
            if (value) Wake(mb);
            else Call(mb, "OnDisable");
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Sleep(go);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) Kill(c);
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp == null) { obj.destroyed = true; return; }
            MonoBehaviour mb = comp as MonoBehaviour;
            if (mb != null && mb.awoken && mb.isEnabled && mb.go.activeInHierarchy) { StopCoroutines(mb, r => true); Call(mb, "OnDisable"); }
            Kill(comp);
            comp.go.components.Remove(comp);
        }

        static void Kill(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, r => true);
                invokes.RemoveAll(i => i.target == mb);
                pendingStart.Remove(mb);
                if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            foreach (Transform t in go.transform.root.gameObject.GetComponentsInChildren<Transform>(true)) t.gameObject.sceneHandle = KeptScene;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray()) if (pair.Value is Component && !(pair.Value is Transform)) Remap(pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Transform t in copy.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.isAsset = false;
                Register(t.gameObject);
                if (parent != null) t.gameObject.sceneHandle = parent.gameObject.sceneHandle;
            }
            if (building == null) WakeTree(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.active = source.active;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (source.transform is RectTransform) AddComponent(copy, typeof(RectTransform));
            copy.transform.CopyFrom(source.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component cc = (Component)c.ShallowCopy();
                cc.go = copy;
                MonoBehaviour mb = cc as MonoBehaviour;
                if (mb != null) { mb.awoken = false; mb.started = false; }
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cchild = CopyTree(child.gameObject, map);
                cchild.transform.parentTransform = copy.transform;
                copy.transform.children.Add(cchild.transform);
            }
            return copy;
        }

        static void Remap(Object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType.Assembly == typeof(Host).Assembly && f.DeclaringType.Namespace == "UnityEngine" && (f.DeclaringType == typeof(Behaviour) || f.DeclaringType == typeof(MonoBehaviour))) continue;
                    object v = f.GetValue(target);
                    Object o = v as Object;
                    if (!ReferenceEquals(o, null)) { Object m; if (map.TryGetValue(o, out m)) f.SetValue(target, m); continue; }
                    // A UnityEvent field on the clone gets a new, empty event, so the clone keeps
                    // none of the original's listeners, while Unity's Instantiate copies the
                    // persistent listeners set in the editor.
                    if (v != null && v.GetType().Name.StartsWith("UnityEvent")) f.SetValue(target, Activator.CreateInstance(v.GetType()));
                    else if (v is IDictionary) f.SetValue(target, Activator.CreateInstance(v.GetType(), v));
                    if (v is Array && !(v is byte[]))
                    {
                        Array a = (Array)((Array)v).Clone();
                        for (int i = 0; i < a.Length; i++) { Object e = a.GetValue(i) as Object; Object m; if (!ReferenceEquals(e, null) && map.TryGetValue(e, out m)) a.SetValue(m, i); }
                        f.SetValue(target, a);
                    }
                    else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList l = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object e in (IList)v) { Object m; l.Add(e is Object && map.TryGetValue((Object)e, out m) ? m : e); }
                        f.SetValue(target, l);
                    }
                }
            }
        }

        // ---- reflection calls ----
        static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        static object Call(MonoBehaviour mb, string name) { return CallMethod(mb, name, null, false, false); }

        internal static object CallMethod(object target, string name, object arg, bool withArg, bool required = true)
        {
            MethodInfo m = Find(target.GetType(), name, withArg ? 1 : 0);
            if (m == null && withArg && arg == null) m = Find(target.GetType(), name, 0);
            if (m == null)
            {
                if (required) Debug.LogError("No method " + name + " on " + target);
                return null;
            }
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool withArg, SendMessageOptions options)
        {
            bool found = false;
            // The methods are called whether or not the object is active, while Unity's
            // SendMessage sends nothing to an inactive object.
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                if (Find(c.GetType(), name, 1) == null && Find(c.GetType(), name, 0) == null) continue;
                found = true;
                CallMethod(c, name, value, Find(c.GetType(), name, 1) != null);
            }
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            Coroutine c = new Coroutine { owner = owner };
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in routines.ToArray())
                if (c.owner == (object)owner && which(c)) { c.done = true; routines.Remove(c); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    c.stack.Clear();
                }
                if (!more)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; routines.Remove(c); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { c.stack.Push((IEnumerator)y); continue; }
                c.waitOn = y;
                c.waitFrame = Time.frameCount;
                c.waitUntil = y is WaitForSeconds ? Time.time + ((WaitForSeconds)y).seconds : 0;
                return;
            }
        }

        static void ResumeRoutines(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; routines.Remove(c); continue; }
                object w = c.waitOn;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (w is WaitForSeconds) ready = Time.frameCount > c.waitFrame && Time.time >= c.waitUntil - 1e-4f;
                else if (w is Coroutine) ready = ((Coroutine)w).done;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else if (w is CustomYieldInstruction) ready = !((CustomYieldInstruction)w).keepWaiting;
                else ready = Time.frameCount > c.waitFrame;
                if (ready) Advance(c);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = mb, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.target == mb && i.method == method); }

        // ---- scenes ----
        internal static string SceneName(int handle)
        {
            string n;
            if (handle == KeptScene) return "DontDestroyOnLoad";
            return scenes.TryGetValue(handle, out n) ? n : null;
        }
        internal static int SceneHandle(string name) { return scenes.FirstOrDefault(s => s.Value == name).Key; }

        internal static void RequestLoad(string name, AsyncOperation op, bool additive)
        {
            if (additive) sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            else singleLoad = name;
        }

        static void ProcessSceneLoads()
        {
            if (singleLoad != null)
            {
                string name = singleLoad;
                singleLoad = null;
                if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
                foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null && go.sceneHandle != KeptScene) DestroyNow(go);
                foreach (int h in scenes.Keys.ToArray()) { Scene s = new Scene { handle = h }; SceneManager.RaiseUnloaded(s); scenes.Remove(h); }
                Build(name, true);
            }
            foreach (KeyValuePair<string, AsyncOperation> load in sceneLoads.ToArray())
            {
                sceneLoads.Remove(load);
                if (builders.ContainsKey(load.Key)) Build(load.Key, false);
                else Debug.LogError("Scene '" + load.Key + "' couldn't be loaded because it has not been added to the build settings");
                load.Value.Finish();
            }
        }

        static void Build(string name, bool makeActive)
        {
            int handle = nextScene++;
            scenes[handle] = name;
            int before = activeScene;
            activeScene = handle;
            List<GameObject> made = new List<GameObject>();
            building = made;
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            building = null;
            if (!makeActive) activeScene = before;
            foreach (GameObject go in made) if (go.transform.parent == null && !go.isAsset) WakeTree(go);
        }

        internal static void Unload(int handle)
        {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.sceneHandle == handle && go.transform.parent == null) DestroyNow(go);
            SceneManager.RaiseUnloaded(new Scene { handle = handle });
            scenes.Remove(handle);
        }

        internal static void Merge(int from, int to)
        {
            foreach (GameObject go in objects) if (go.sceneHandle == from) go.sceneHandle = to;
            scenes.Remove(from);
            SceneManager.RaiseUnloaded(new Scene { handle = from });
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get { return Host.SceneName(handle); } }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        internal static void RaiseUnloaded(Scene s) { if (sceneUnloaded != null) sceneUnloaded(s); }

        public static void LoadScene(string sceneName) { Host.RequestLoad(sceneName, null, false); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            if (mode == LoadSceneMode.Additive) Host.RequestLoad(sceneName, op, true);
            else { Host.RequestLoad(sceneName, null, false); Host.Later(op.Finish); }
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            Host.Later(() => { if (scene.IsValid()) Host.Unload(scene.handle); op.Finish(); });
            return op;
        }
        public static Scene GetActiveScene() { return new Scene { handle = Host.activeScene }; }
        public static Scene GetSceneByName(string name) { return new Scene { handle = Host.SceneHandle(name) }; }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene) { Host.Merge(sourceScene.handle, destinationScene.handle); }
    }
}
