using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test gets a fresh engine on a new data folder, the project's statics as at load, and, when it
/// asks, the event service started in-process on a free loopback port with its own data file.
/// </summary>
public abstract class PlayerTest : IDisposable
{
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "rsvp-test-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Output = new List<string>();
    protected JsonObject Event = (JsonObject)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "event.json")));
    protected WebApplication Service;
    static Dictionary<FieldInfo, object> initial;

    protected PlayerTest()
    {
        if (initial == null)
        {
            initial = new Dictionary<FieldInfo, object>();
            foreach (Type t in typeof(ClientManager).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) initial[f] = f.GetValue(null);
            }
        }
        Restart();
    }

    /// <summary>A new start of the app on the same data folder: the project's statics as at load, every scene registered.</summary>
    protected virtual void Restart()
    {
        foreach (KeyValuePair<FieldInfo, object> f in initial) f.Key.SetValue(null, f.Value);
        Program.Setup(Data);
        if (Service != null) ClientManager.SERVER_HOST = Service.Urls.First();
        Host.Output = line => { lock (Output) Output.Add(line); };
    }

    /// <summary>Starts the event service over Event (edited first when a test needs other data), with its content files from contentDir when given.</summary>
    protected string Serve(string contentDir = null)
    {
        string file = Path.Combine(Data, "event.json");
        File.WriteAllText(file, Event.ToJsonString());
        Service = EventService.EventServer.Start("http://127.0.0.1:0", file, contentDir);
        ClientManager.SERVER_HOST = Service.Urls.First();
        return ClientManager.SERVER_HOST;
    }

    /// <summary>A copy of the service's content files that a test may change.</summary>
    protected string ContentCopy()
    {
        string content = Path.Combine(AppContext.BaseDirectory, "content"), copy = Path.Combine(Data, "content");
        foreach (string f in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(copy, Path.GetRelativePath(content, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        return copy;
    }

    // The phase flags as the timetable sets them.
    protected static void Phase(string phase)
    {
        ContentDownloader.isInvitation = phase == "invitation";
        ContentDownloader.isWifi = phase == "wifi";
        ContentDownloader.isUnveil = phase == "wifi" || phase == "unveil";
        ContentDownloader.isNorlenorUnveil = phase == "unveil";
        ContentDownloader.isLanyard = phase == "lanyard";
    }

    // Starts AR from its loading scene and waits until Vuforia runs and the markers are mapped.
    protected void Enter(string phase, bool closeGuide = true)
    {
        Phase(phase);
        Host.Start("ARLoading");
        Assert.True(Until(() => Find<TargetEventHandler>() != null));
        Host.Step();
        if (closeGuide) Run("tap ARManager.SetEnableGuide False");
    }

    // Fills and sends the registration form of the main view.
    protected void Register(string first, string surname, string passcode)
    {
        Run("swipe down");
        Assert.True(Until(() => Host.Live().First(g => g.name == "form" && g.activeInHierarchy).GetComponent<CanvasGroup>().alpha == 1));
        Run("type firstname " + first, "type surname " + surname, "type passcode " + passcode, "tap RegisterView.Regist");
    }

    protected static string Pref(string key) { return PlayerPrefs.GetString(key); }
    protected bool Until(Func<bool> condition, float seconds = 20) { return Host.RunUntil(condition, seconds); }
    protected void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    protected bool Printed(string text) { lock (Output) return Output.Any(l => l.Contains(text)); }
    protected T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    public virtual void Dispose()
    {
        Host.Reset(null);
        if (Service != null) Service.StopAsync().Wait();
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
