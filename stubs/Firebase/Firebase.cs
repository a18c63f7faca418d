// Stand-in for the Firebase SDK (app, analytics, messaging): analytics calls are printed and recorded, the token and push messages come from the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public sealed class FirebaseApp
    {
        /// <summary>
        /// Always completes at once with Available, whereas the real SDK checks Google Play
        /// services on Android and can report a missing or outdated dependency.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.FromResult(DependencyStatus.Available); }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal string text;
        public Parameter(string parameterName, string parameterValue) { text = parameterName + "=" + parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventSelectContent = "select_content";
        public const string ParameterItemCategory = "item_category";
        public const string ParameterItemId = "item_id";
        public const string ParameterItemName = "item_name";
        // Every call, e.g. "select_content item_category=AR item_id=... item_name=...", for tests.
        public static List<string> Logged = new List<string>();

        static FirebaseAnalytics()
        {
            Host.OnReset += () => Logged.Clear();
        }

        static void Record(string line)
        {
            Logged.Add(line);
            Host.Print("[analytics] " + line);
        }

        public static void LogEvent(string name, params Parameter[] parameters) { Record(name + string.Concat(parameters.Select(p => " " + p.text))); }
        public static void SetUserProperty(string name, string property) { Record("user_property " + name + "=" + property); }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public sealed class FirebaseMessage
    {
        public FirebaseNotification Notification { get; set; }
        public string From { get; set; } = "";
        public Uri Link { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; private set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public static class FirebaseMessaging
    {
        static readonly object gate = new object();
        static EventHandler<TokenReceivedEventArgs> tokenHandlers;
        static List<EventHandler<TokenReceivedEventArgs>> waiting = new List<EventHandler<TokenReceivedEventArgs>>();
        static string topic;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // A handler added gets the install's token on the next frame.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { lock (gate) { tokenHandlers += value; waiting.Add(value); } }
            remove { lock (gate) { tokenHandlers -= value; waiting.Remove(value); } }
        }

        static FirebaseMessaging()
        {
            Host.OnFrame += RaiseToken;
            Host.OnReset += () =>
            {
                lock (gate) { tokenHandlers = null; waiting.Clear(); }
                MessageReceived = null;
                topic = null;
            };
        }

        public static void Subscribe(string topicName)
        {
            // Only the last topic is kept, so a later call replaces the earlier one, while the
            // real SDK keeps the device subscribed to every topic it subscribed to; pushes are
            // reported as coming from this last topic alone.
            topic = topicName;
            Host.Print("[messaging] subscribed to " + topicName);
        }

        // One token per install, kept in the data folder.
        static string Token()
        {
            string file = Path.Combine(Host.DataFolder, "push-token");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N"));
            return File.ReadAllText(file);
        }

        static void RaiseToken()
        {
            EventHandler<TokenReceivedEventArgs>[] due;
            lock (gate)
            {
                due = waiting.ToArray();
                waiting.Clear();
            }
            foreach (EventHandler<TokenReceivedEventArgs> h in due) h(null, new TokenReceivedEventArgs(Token()));
        }

        // The player's "push TITLE BODY": a notification on the subscribed topic.
        public static void Push(string title, string body)
        {
            Host.Print("[messaging] push: " + title + " / " + body);
            FirebaseMessage m = new FirebaseMessage { Notification = new FirebaseNotification { Title = title, Body = body }, From = topic == null ? "" : "/topics/" + topic };
            if (MessageReceived != null) MessageReceived(null, new MessageReceivedEventArgs(m));
        }
    }
}
