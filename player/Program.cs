// The start: plays the host's part for the app's scripts (scenes, frame loop, typed input).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // The data folder comes from PLAYER_DATA, or else player-data resolved against the working
        // directory.
        Setup(Environment.GetEnvironmentVariable("PLAYER_DATA") ?? Path.GetFullPath("player-data"));
        Host.Start(args.Length > 0 ? args[0] : "Splash");
        Host.Step();
        string line;
        // Reading stops at end of input, at a quit line, or when the host asks to quit. An
        // exception from one command is printed, and the loop goes on.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            // The # check is made on the untrimmed line, so only a # in the first column marks a
            // comment line.
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("[player] " + e.Message); }
        }
        return 0;
    }

    /// <summary>Resets the engine onto a data folder and registers every scene; the tests start here too.</summary>
    public static void Setup(string dataFolder)
    {
        Host.Reset(dataFolder);
        // EVENT_SERVER overrides the server address. Without it, the local address on port 5080 is
        // used.
        ClientManager.SERVER_HOST = Environment.GetEnvironmentVariable("EVENT_SERVER") ?? "http://127.0.0.1:5080";
        string wifi = Environment.GetEnvironmentVariable("WIFI_IN_RANGE");
        if (wifi != null)
            foreach (string pair in wifi.Split(',', StringSplitOptions.RemoveEmptyEntries))
                Android.DeviceWifi.InRange[pair.Split(':')[0]] = pair.Substring(pair.IndexOf(':') + 1);
        RsvpScenes.Register();
        ARScenes.Register();
        WifiScenes.Register();
        DevScenes.Register();
    }

    /// <summary>Carries out one typed command.</summary>
    public static void Run(string line)
    {
        // The line splits into at most three words, so the third keeps its spaces: "type passcode
        // 12 34" gives w[2] = "12 34". Main drops blank lines; an empty line here would have no
        // w[0].
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Trim().Length > w[0].Length ? line.Trim().Substring(w[0].Length).Trim() : "";
        switch (w[0])
        {
            // The wait, screen, prefs and unknown-command cases return without the Host.Step after
            // the switch. Every other case ends with one step.
            case "wait": Host.Wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); return;
            case "tap": Tap(w[1], w.Length > 2 ? w[2] : null); break;
            case "type": Find(w[1]).GetComponent<Text>().text = w.Length > 2 ? w[2] : ""; break;
            case "swipe": Swipe(w[1]); break;
            // click steps once itself and once more after the switch.
            case "click": Host.Click(float.Parse(w[1]), float.Parse(w[2])); Host.Step(); break;
            // Key and orientation names match case-insensitively, so "key escape" gives
            // KeyCode.Escape.
            case "key": Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
            case "orient": Host.Orient((DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), w[1], true)); break;
            case "pause": Host.Pause(true); break;
            case "resume": Host.Pause(false); break;
            case "see": Vuforia.Tracking.SetStatus(w[1], Vuforia.TrackableBehaviour.Status.TRACKED); break;
            case "lose": Vuforia.Tracking.SetStatus(w[1], Vuforia.TrackableBehaviour.Status.NOT_FOUND); break;
            case "dialog": Android.android.app.AlertDialog.Press(w[1]); break;
            case "push": Firebase.Messaging.FirebaseMessaging.Push(w[1], w.Length > 2 ? w[2] : ""); break;
            case "screen": Console.Write(ScreenDump()); return;
            case "prefs":
                // Prints prefs.json from the data folder, or {} when no file is there yet.
                string file = Path.Combine(Host.DataFolder, "prefs.json");
                Console.WriteLine(File.Exists(file) ? File.ReadAllText(file) : "{}");
                return;
            default: Console.WriteLine("[player] unknown command " + w[0]); return;
        }
        Host.Step();
    }

    /// <summary>
    /// Prefers an active object with the name and falls back to an inactive one, so "type" can fill
    /// a hidden Text. Throws when no object has the name.
    /// </summary>
    static GameObject Find(string name)
    {
        GameObject go = Host.Live().FirstOrDefault(g => g.activeInHierarchy && g.name == name) ?? Host.Live().FirstOrDefault(g => g.name == name);
        if (go == null) throw new ArgumentException("no object " + name);
        return go;
    }

    /// <summary>A button press: calls Component.Method on the first active component of that type.</summary>
    public static void Tap(string target, string arg)
    {
        // target has the form Type.Method, and only the short class name is compared. A target
        // without a dot has no parts[1], and the lookup below throws.
        string[] parts = target.Split('.');
        Component c = Host.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(x => x.GetType().Name == parts[0]);
        if (c == null) throw new ArgumentException("no active " + parts[0]);
        // Takes the first public method with that name whose parameter count is 0, or 1 when an
        // argument is given. Overloads with the same count are not told apart, and when none
        // matches, First throws.
        MethodInfo m = c.GetType().GetMethods().First(x => x.Name == parts[1] && x.GetParameters().Length == (arg == null ? 0 : 1));
        // The text is converted to the parameter's type in the invariant culture, so "1.5" for a
        // float parameter gives 1.5f.
        object[] a = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
        m.Invoke(c, a);
    }

    /// <summary>A finger drag over the screen, sent to the drag handlers of the active views.</summary>
    static void Swipe(string direction)
    {
        // Any word other than up, down or left means right. Eight steps of 60 pixels move the
        // finger 480 pixels in all.
        Vector2 step = direction == "up" ? new Vector2(0, 60) : direction == "down" ? new Vector2(0, -60) : direction == "left" ? new Vector2(-60, 0) : new Vector2(60, 0);
        // Receivers are gathered once, as the MonoBehaviours implementing IBeginDragHandler. A
        // view that implements only IDragHandler or IEndDragHandler receives nothing.
        MonoBehaviour[] views = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is IBeginDragHandler).ToArray();
        // The drag starts at the screen centre, using integer division of the width and height.
        PointerEventData data = new PointerEventData { position = new Vector2(Screen.width / 2, Screen.height / 2) };
        foreach (IBeginDragHandler v in views) v.OnBeginDrag(data);
        for (int i = 0; i < 8; i++)
        {
            data.delta = step;
            data.position += step;
            foreach (MonoBehaviour v in views) if (v is IDragHandler) ((IDragHandler)v).OnDrag(data);
            // Each drag step is followed by one frame step. After the end event, the host waits
            // one second.
            Host.Step();
        }
        foreach (MonoBehaviour v in views) if (v is IEndDragHandler) ((IEndDragHandler)v).OnEndDrag(data);
        Host.Wait(1);
    }

    /// <summary>The active objects with their texts, alphas and enabled states, the GUI labels and the dialog shown.</summary>
    public static string ScreenDump()
    {
        StringBuilder sb = new StringBuilder();
        // Only active root objects are walked. Dump then descends only into children that are
        // active themselves.
        foreach (GameObject root in Host.Live().Where(g => g.transform.parent == null && g.activeInHierarchy)) Dump(root, 0, sb);
        // Labels is cleared before the single GUI draw, so it holds only this call's labels.
        GUILayout.Labels.Clear();
        Host.DrawGUI();
        foreach (string label in GUILayout.Labels) sb.AppendLine("[gui] " + label);
        if (Android.android.app.AlertDialog.Current != null) sb.AppendLine("[dialog] " + Android.android.app.AlertDialog.Current);
        return sb.ToString();
    }

    static void Dump(GameObject go, int depth, StringBuilder sb)
    {
        // Each level of depth indents two spaces.
        StringBuilder line = new StringBuilder(new string(' ', depth * 2) + go.name);
        foreach (Component c in go.GetComponents<Component>())
        {
            // Newlines in a Text are written as \n so that each object stays on one output line.
            if (c is Text) line.Append(" text=\"" + ((Text)c).text?.Replace("\n", "\\n") + "\"");
            else if (c is CanvasGroup) line.Append(" alpha=" + ((CanvasGroup)c).alpha.ToString("0.##"));
            else if (c is Image && ((Image)c).sprite != null) line.Append(" sprite=" + ((Image)c).sprite.texture?.width + "x" + ((Image)c).sprite.texture?.height);
            // The disabled and renderer-off marks are separate ifs, so they can follow a text,
            // alpha or sprite entry on the same object.
            if (c is Behaviour && !((Behaviour)c).enabled) line.Append(" [" + c.GetType().Name + " disabled]");
            if (c is Renderer && !((Renderer)c).enabled) line.Append(" [renderer off]");
        }
        sb.AppendLine(line.ToString());
        foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Dump(child.gameObject, depth + 1, sb);
    }
}
