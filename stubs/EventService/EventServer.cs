// Stand-in for the event web service: answers every ClientManager path, serves content files and QR passes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EventService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080", data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls") url = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }
            var app = EventServer.Start(url, data);
            Console.WriteLine("Event service listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }

    public static class EventServer
    {
        /// <summary>Starts the service on url (port 0 picks a free one; app.Urls tells which).</summary>
        public static WebApplication Start(string url, string dataFile = null, string contentDir = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            new Service(dataFile ?? Path.Combine(AppContext.BaseDirectory, "event.json"),
                contentDir ?? Path.Combine(AppContext.BaseDirectory, "content")).Map(app);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }

    class Fail : Exception
    {
        public int Code;
        public Fail(int code, string message) : base(message) { Code = code; }
    }

    class Device
    {
        // Every token issued stays valid until its own lifetime ends, so a refresh does not break requests already sent.
        public Dictionary<string, DateTime> Tokens = new Dictionary<string, DateTime>();
    }

    class Service
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly string[] FileKeys = { "dat", "xml", "ios", "android", "marker-dat", "marker-xml", "video-0", "video-1", "video-2" };

        readonly JsonObject data;
        readonly string contentDir;
        readonly DateTimeOffset started = DateTimeOffset.UtcNow;
        readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        readonly Dictionary<string, string> registered = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Service(string dataFile, string contentDir)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            this.contentDir = Path.GetFullPath(contentDir);
        }

        public void Map(WebApplication app)
        {
            Api(app, "POST", "/v3/auth/init", false, A10);
            Api(app, "GET", "/v3/auth/token", false, A20);
            Api(app, "GET", "/v3/settings/policy", true, (c, f) => new JsonObject { ["policy"] = Str("policy") });
            Api(app, "GET", "/v3/settings/videos", true, (c, f) => Videos());
            Api(app, "GET", "/v4/settings/dday", true, (c, f) => Dday());
            Api(app, "GET", "/v3/settings/livestate", true, (c, f) => new JsonObject { ["liveState"] = Str("live", "state"), ["liveUrl"] = Str("live", "url") });
            Api(app, "GET", "/v3/settings/360livestate", true, (c, f) => new JsonObject { ["360liveState"] = Str("live", "360state"), ["360liveUrl"] = Str("live", "360url") });
            Api(app, "GET", "/v1/settings/version", true, (c, f) => new JsonObject { ["android"] = Str("app", "android"), ["iOS"] = Str("app", "iOS"), ["uri"] = Str("app", "android-store") });
            Api(app, "GET", "/v3/settings/registration", true, (c, f) => Registration());
            Api(app, "GET", "/v3/settings/disclaimer", true, (c, f) => Period("disclaimer", new JsonObject()));
            Api(app, "GET", "/v3/settings/wifi", true, (c, f) => Period("wifi", new JsonObject
            {
                ["ssid"] = Str("wifi", "ssid"), ["password"] = Str("wifi", "password"), ["security"] = Str("wifi", "security"),
                ["messages"] = data["wifi"]["messages"].DeepClone()
            }));
            Api(app, "POST", "/v3/guest/register", true, G20);
            Api(app, "POST", "/v3/guest/qr", true, G60);
            Api(app, "POST", "/v3/guest/checkin", true, G70);
            Api(app, "GET", "/v1/settings/arBundles", true, (c, f) => Bundles(c.Request));
            Api(app, "GET", "/v1/settings/arSchedule", true, (c, f) => Timetable());
            Api(app, "GET", "/v3/settings/camera", true, (c, f) => new JsonObject
            {
                ["camera"] = data["camera"].DeepClone(), ["led"] = data["led"].DeepClone(), ["scan-mode"] = data["scan-mode"].DeepClone()
            });
            var methods = new[] { "GET", "HEAD" };
            app.MapMethods("/content/{kind}/{folder}/{version}/{file}", methods, (string kind, string folder, string version, string file) =>
                version == Str("content", kind, "version") ? SendFile(Path.Combine(contentDir, kind, folder, file)) : Results.NotFound());
            app.MapMethods("/files/{**path}", methods, (HttpRequest r, string path) =>
            {
                try { CheckToken(r); } catch (Fail) { return Results.Unauthorized(); }
                return SendFile(FindFile(path));
            });
            app.MapGet("/v3/guest/qrimage", (string email) => QrImage(email));
        }

        void Api(WebApplication app, string method, string path, bool auth, Func<HttpContext, IFormCollection, JsonNode> handler)
        {
            app.MapMethods(path, new[] { method }, async (HttpContext c) =>
            {
                var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
                int code = 200;
                string message = "OK";
                JsonNode result;
                try
                {
                    if (auth) CheckToken(c.Request);
                    lock (this) result = handler(c, form);
                }
                catch (Fail e)
                {
                    code = e.Code;
                    message = e.Message;
                    result = path.EndsWith("/videos") ? new JsonArray() : new JsonObject { ["message"] = message };
                }
                var reply = new JsonObject
                {
                    ["meta"] = new JsonObject { ["code"] = code, ["message"] = message, ["version"] = path.Split('/')[1].TrimStart('v') },
                    ["result"] = result
                };
                return Results.Text(reply.ToJsonString(Json), "application/json", Encoding.UTF8);
            });
        }

        void CheckToken(HttpRequest r)
        {
            lock (this)
            {
                string uid = r.Headers["x-unpacked-uid"], token = r.Headers["x-unpacked-token"];
                if (string.IsNullOrEmpty(uid) || !devices.TryGetValue(uid, out var d) || !d.Tokens.TryGetValue(token ?? "", out var issued))
                    throw new Fail(302, "Access token is invalid");
                if (DateTime.UtcNow - issued > TimeSpan.FromSeconds((double)data["token-lifetime-seconds"]))
                    throw new Fail(301, "Access token has expired");
            }
        }

        JsonNode A10(HttpContext c, IFormCollection form)
        {
            string uid = c.Request.Headers["x-unpacked-uid"];
            if (string.IsNullOrEmpty(uid)) throw new Fail(303, "Auth code has expired: no uid");
            if (!devices.TryGetValue(uid, out var d)) d = new Device();
            devices[uid] = d;
            return Issue(d);
        }

        JsonNode A20(HttpContext c, IFormCollection form)
        {
            string uid = c.Request.Headers["x-unpacked-uid"];
            if (string.IsNullOrEmpty(uid) || !devices.TryGetValue(uid, out var d)) throw new Fail(303, "Auth code has expired: unknown uid");
            return Issue(d);
        }

        static JsonNode Issue(Device d)
        {
            string token = Guid.NewGuid().ToString("N");
            d.Tokens[token] = DateTime.UtcNow;
            return new JsonObject { ["x-unpacked-token"] = token };
        }

        JsonNode Videos()
        {
            var list = new JsonArray();
            foreach (var v in data["videos"].AsArray())
            {
                var o = v.DeepClone().AsObject();
                o["index"] = list.Count;
                list.Add(o);
            }
            return list;
        }

        JsonNode Dday() => new JsonObject
        {
            ["date"] = DdayTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            ["timezone"] = Str("dday", "timezone"), ["status"] = Str("dday", "status"),
            ["info-event"] = Str("dday", "info-event"), ["info-open"] = Str("dday", "info-open")
        };

        JsonNode Registration()
        {
            string open = (bool)data["registration"]["open"] ? "Y" : "N";
            return new JsonObject
            {
                ["android"] = open, ["iOS"] = open, ["register"] = open,
                ["completed"] = Str("registration", "completed"), ["msg"] = Str("registration", "closed")
            };
        }

        JsonNode Period(string section, JsonObject o)
        {
            o["text"] = Str(section, "text");
            o["from"] = Time(data[section]["from"]);
            o["to"] = Time(data[section]["to"]);
            o["timezone"] = Str("dday", "timezone");
            return o;
        }

        JsonNode Timetable()
        {
            var o = new JsonObject();
            foreach (var kv in data["timetable"].AsObject())
                o[kv.Key] = kv.Key == "unveil-duration" ? kv.Value.DeepClone() : Time(kv.Value);
            return o;
        }

        JsonNode G20(HttpContext c, IFormCollection f)
        {
            if (!(bool)data["registration"]["open"]) throw new Fail(310, "Registration is closed.");
            var g = data["guests"].AsArray().FirstOrDefault(x => Same(x["firstName"], f["firstName"]) && Same(x["surname"], f["surname"]));
            if (g == null) throw new Fail(311, "We could not find your name on the guest list.");
            if ((string)g["passcode"] != f["passcode"].ToString()) throw new Fail(312, "Incorrect passcode, please check your passcode again.");
            string email = (string)g["email"], uid = c.Request.Headers["x-unpacked-uid"];
            if (registered.TryGetValue(email, out var by) && by != uid) throw new Fail(313, "This guest is already registered on another device.");
            registered[email] = uid;
            string encoded = Encode(email);
            return new JsonObject { ["encodedEmail"] = encoded, ["qrUrl"] = QrUrl(c.Request, encoded) };
        }

        JsonNode G60(HttpContext c, IFormCollection f)
        {
            string email = f["email"].ToString();
            if (!data["guests"].AsArray().Any(x => Same(x["email"], email))) throw new Fail(311, "We could not find this e-mail on the guest list.");
            if (!registered.ContainsKey(email)) throw new Fail(314, "This guest has not registered yet.");
            string encoded = Encode(email);
            return new JsonObject { ["encodedEmail"] = encoded, ["qrUrl"] = QrUrl(c.Request, encoded) };
        }

        JsonNode G70(HttpContext c, IFormCollection f)
        {
            string email = Decode(f["email"].ToString());
            bool ok = email != null && registered.ContainsKey(email);
            return new JsonObject { ["check"] = ok ? "Y" : "N" };
        }

        JsonNode Bundles(HttpRequest r)
        {
            string host = r.Scheme + "://" + r.Host;
            var result = new JsonObject();
            foreach (var kv in data["content"].AsObject())
            {
                if (kv.Key == "messages") { result[kv.Key] = kv.Value.DeepClone(); continue; }
                var o = new JsonObject();
                foreach (var key in FileKeys)
                {
                    string file = (string)kv.Value[key], folder = Folder(key);
                    string path = file == null ? null : Path.Combine(contentDir, kv.Key, folder, file);
                    bool offered = path != null && File.Exists(path);
                    o[key + "-url"] = offered ? $"{host}/content/{kv.Key}/{folder}/{kv.Value["version"]}/{file}" : "";
                    o[key + "-md5"] = offered ? Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))) : "";
                }
                result[kv.Key] = o;
            }
            return result;
        }

        static string Folder(string key) => key == "android" || key == "ios" ? key : key.StartsWith("video") ? "video" : "marker";

        IResult SendFile(string path)
        {
            if (path != null && File.Exists(path)) return Results.File(path, "application/octet-stream");
            if (path != null && path.EndsWith(".manifest") && File.Exists(path[..^9]))
                return Results.Bytes(Manifest(path[..^9]), "text/plain");
            return Results.NotFound();
        }

        static byte[] Manifest(string bundle)
        {
            byte[] bytes = File.ReadAllBytes(bundle);
            var sb = new StringBuilder("ManifestFileVersion: 0\nCRC: " + BitConverter.ToUInt32(MD5.HashData(bytes), 0) + "\n");
            sb.Append("Hashes:\n  AssetFileHash:\n    serializedVersion: 2\n    Hash: " + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\nAssets:\n");
            foreach (var line in Encoding.UTF8.GetString(bytes).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                sb.Append("- " + line + "\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Contains("..") || !Directory.Exists(contentDir)) return null;
            return Directory.EnumerateFiles(contentDir, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
                .FirstOrDefault(p => ("/" + Path.GetRelativePath(contentDir, p).Replace('\\', '/')).EndsWith("/" + path));
        }

        IResult QrImage(string email)
        {
            string plain = Decode(email);
            lock (this)
                if (plain == null || !registered.ContainsKey(plain)) return Results.NotFound();
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 256, Height = 256, Margin = 2 }
            };
            var pixels = writer.Write(email);
            var png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(pixels.Pixels, pixels.Width, pixels.Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return Results.Bytes(png.ToArray(), "image/png");
        }

        static string QrUrl(HttpRequest r, string encoded) => $"{r.Scheme}://{r.Host}/v3/guest/qrimage?email={Uri.EscapeDataString(encoded)}";

        static string Encode(string email) => Convert.ToBase64String(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));

        static string Decode(string encoded)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? "")); }
            catch (FormatException) { return null; }
        }

        static bool Same(JsonNode a, string b) => string.Equals(((string)a)?.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        string Str(params string[] keys)
        {
            JsonNode n = data;
            foreach (var k in keys) n = n?[k];
            return n == null ? "" : n.ToString();
        }

        TimeSpan Offset() => TimeSpan.Parse(Str("dday", "utc-offset").TrimStart('+'), CultureInfo.InvariantCulture);

        DateTimeOffset DdayTime()
        {
            var d = data["dday"]["date"];
            if (d.GetValueKind() == JsonValueKind.Number)
            {
                var t = started.ToOffset(Offset()).AddMinutes((double)d);
                return t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
            }
            return new DateTimeOffset(DateTime.ParseExact((string)d, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Offset());
        }

        string Time(JsonNode n) => n.GetValueKind() == JsonValueKind.Number
            ? DdayTime().AddMinutes((double)n).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)
            : (string)n;
    }
}
