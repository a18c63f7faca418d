// Stand-in for Unity's web requests (UnityEngine.Networking, WWW, WWWForm, Caching): http(s) through HttpClient, file and jar:file URLs from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Requests over http(s) run as tasks tracked here so a caller can wait for them. File and
    /// jar:file URLs are read from disk and finish inside SendWebRequest itself. Asset bundles
    /// fetched with a version go into one in-memory cache shared by every request.
    /// </summary>
    public static class WebRequests
    {
        static readonly List<Task> pending = new List<Task>();

        internal static void Add(Task t)
        {
            lock (pending) pending.Add(t);
        }

        // Blocks until every request in flight has finished or the time is up; true when none is left.
        public static bool WaitAll(int milliseconds)
        {
            Task[] all;
            lock (pending)
            {
                pending.RemoveAll(t => t.IsCompleted);
                all = pending.ToArray();
            }
            return Task.WaitAll(all, milliseconds);
        }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        internal static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        byte[] body;
        string cacheKey, reason, failure;
        Task task;
        long received, length;
        public string url;
        public string method;
        public DownloadHandler downloadHandler;
        public long responseCode;

        static UnityWebRequest()
        {
            Host.OnReset += () => { lock (cache) cache.Clear(); };
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, "HEAD");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), body = formData.data };
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri, version, crc), cacheKey = uri + "#" + version };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value ?? "";
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return responseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public bool isDone { get { return task != null && task.IsCompleted; } }
        public bool isNetworkError { get { return isDone && failure != null; } }
        public bool isHttpError { get { return isDone && failure == null && responseCode >= 400; } }
        public string error { get { return !isDone ? null : failure ?? (responseCode >= 400 ? "HTTP/1.1 " + responseCode + " " + reason : null); } }
        public float downloadProgress { get { return isDone ? 1f : length > 0 ? (float)received / length : 0f; } }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        /// <summary>
        /// A non-http URL is read and finished before this returns, so isDone is already true. In
        /// Unity the same request completes asynchronously.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            byte[] hit = null;
            bool http = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (http && cacheKey != null) lock (cache) cache.TryGetValue(cacheKey, out hit);
            if (hit != null)
            {
                Deliver(hit);
            }
            else if (http)
            {
                task = Task.Run(Fetch);
                WebRequests.Add(task);
                return new UnityWebRequestAsyncOperation { webRequest = this };
            }
            else
            {
                string path = Host.LocalPath(url);
                try
                {
                    Deliver(File.ReadAllBytes(path));
                }
                catch (Exception)
                {
                    failure = "Cannot connect to destination host";
                }
            }
            task = Task.CompletedTask;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Deliver(byte[] data)
        {
            responseCode = 200;
            length = received = data.Length;
            if (downloadHandler == null) return;
            downloadHandler.Start(data.Length);
            downloadHandler.Receive(data, data.Length);
            downloadHandler.Complete();
        }

        async Task Fetch()
        {
            try
            {
                HttpRequestMessage m = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    m.Content = new ByteArrayContent(body);
                    m.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value) && m.Content != null) m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (HttpResponseMessage r = await client.SendAsync(m, HttpCompletionOption.ResponseHeadersRead))
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> h in r.Headers.Concat(r.Content.Headers)) responseHeaders[h.Key] = string.Join(", ", h.Value);
                    length = r.Content.Headers.ContentLength ?? 0;
                    if (downloadHandler != null && method != "HEAD")
                    {
                        downloadHandler.Start(length);
                        using (Stream s = await r.Content.ReadAsStreamAsync())
                        {
                            byte[] b = new byte[65536];
                            int n;
                            while ((n = await s.ReadAsync(b, 0, b.Length)) > 0)
                            {
                                downloadHandler.Receive(b, n);
                                received += n;
                            }
                        }
                        downloadHandler.Complete();
                    }
                    reason = r.ReasonPhrase;
                    responseCode = (long)r.StatusCode;
                    if (cacheKey != null && responseCode < 400) lock (cache) cache[cacheKey] = downloadHandler.data;
                }
            }
            catch (TaskCanceledException)
            {
                failure = "Request timeout";
            }
            catch (Exception)
            {
                failure = "Cannot connect to destination host";
            }
        }

        /// <summary>
        /// Does nothing here. Unity frees the request's native resources on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest;
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream buffer = new MemoryStream();
        public byte[] data { get { return GetData(); } }
        public string text { get { byte[] d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); } }

        protected virtual byte[] GetData()
        {
            lock (buffer) return buffer.ToArray();
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            lock (buffer) buffer.Write(data, 0, dataLength);
            return true;
        }

        protected virtual void ReceiveContentLength(int contentLength)
        {
        }

        protected virtual void CompleteContent()
        {
        }

        protected virtual float GetProgress()
        {
            return 0f;
        }

        internal void Start(long contentLength)
        {
            ReceiveContentLength((int)contentLength);
        }

        internal void Receive(byte[] data, int dataLength)
        {
            ReceiveData(data, dataLength);
        }

        internal void Complete()
        {
            CompleteContent();
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        /// <summary>
        /// The preallocated buffer is ignored, and the data still collects in the base class's
        /// growing stream. Unity's script handler passes data through that buffer instead.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string url;
        AssetBundle bundle;
        bool loaded;

        public DownloadHandlerAssetBundle(string url, uint crc) : this(url, 0, crc)
        {
        }

        /// <summary>
        /// Version and crc are ignored, so no CRC mismatch ever fails a download here the way it
        /// can in Unity.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint version, uint crc)
        {
            this.url = url;
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    bundle = AssetBundle.Load(Path.GetFileName(url.Split('?')[0]), data);
                }
                return bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return www.isDone && www.error == null ? ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle : null;
        }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url) : this(new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerAssetBundle(url, 0) })
        {
        }

        WWW(UnityWebRequest r)
        {
            request = r;
            r.SendWebRequest();
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(UnityWebRequest.GetAssetBundle(url, (uint)version, 0));
        }

        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return request.isDone; } }
        public string error { get { return request.error; } }
        public byte[] bytes { get { return isDone ? request.downloadHandler.data : new byte[0]; } }
        public AssetBundle assetBundle { get { return DownloadHandlerAssetBundle.GetContent(request); } }

        public void Dispose()
        {
            request.Dispose();
        }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Empties only the in-memory table of versioned bundle downloads. Unity clears its cache
        /// on disk instead.
        /// </summary>
        public static bool ClearCache()
        {
            lock (UnityWebRequest.cache) UnityWebRequest.cache.Clear();
            return true;
        }
    }
}
