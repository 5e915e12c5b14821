// Stand-in for the Unity engine (not the engine itself): WWW and UnityWebRequest doing real HTTP through the framework (HttpWebRequest on a background thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>One HTTP exchange on a background thread; the results are read once isDone is set.</summary>
    internal sealed class HttpExchange
    {
        public string url;
        public string method = "GET";
        public byte[] body;
        public readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        public int timeoutSeconds;

        public long responseCode;
        public byte[] data = new byte[0];
        public string error;
        public bool networkError;
        public readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        public long received;
        public long expected = -1;
        public Action<HttpExchange> onDone;

        HttpWebRequest _request;
        volatile bool _done;
        volatile bool _aborted;

        public bool done
        {
            get { return _done; }
        }

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(_ => Run());
        }

        public void Abort()
        {
            _aborted = true;
            HttpWebRequest r = _request;
            if (r != null) r.Abort();
        }

        void Run()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                _request = request;
                request.Method = method;
                if (timeoutSeconds > 0) request.Timeout = request.ReadWriteTimeout = timeoutSeconds * 1000;
                foreach (var h in requestHeaders)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                    else if (string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = h.Value;
                    else if (string.Equals(h.Key, "Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = h.Value;
                    else request.Headers[h.Key] = h.Value;
                }
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream())
                        s.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    responseCode = (long)response.StatusCode;
                    foreach (string key in response.Headers.AllKeys)
                        responseHeaders[key] = response.Headers[key];
                    expected = response.ContentLength;
                    using (Stream s = response.GetResponseStream())
                    using (var ms = new MemoryStream())
                    {
                        var buffer = new byte[16384];
                        int n;
                        while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                        data = ms.ToArray();
                    }
                    if (responseCode >= 400)
                        error = (int)responseCode + " " + response.StatusDescription;
                }
            }
            catch (Exception e)
            {
                networkError = true;
                error = _aborted ? "Request aborted" : e is WebException we && we.Status == WebExceptionStatus.Timeout
                    ? "Request timeout" : "Cannot connect to destination host (" + e.Message + ")";
            }
            if (onDone != null)
            {
                try
                {
                    onDone(this);
                }
                catch (Exception e)
                {
                    error = error ?? e.Message;
                }
            }
            _done = true;
        }

        public float progress
        {
            get
            {
                if (_done) return 1f;
                long r = Interlocked.Read(ref received);
                return expected > 0 ? Math.Min(1f, (float)r / expected) : 0f;
            }
        }

        /// <summary>The engine's URL encoding: unreserved characters kept, a space as '+', the rest as %xx (UTF-8).</summary>
        public static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? string.Empty))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!*()".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static string Unescape(string s)
        {
            return Uri.UnescapeDataString((s ?? string.Empty).Replace('+', ' '));
        }
    }

    /// <summary>A download started at once; wait for it with yield return, or poll isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpExchange _exchange;
        Texture2D _texture;

        public WWW(string url)
        {
            this.url = url;
            _exchange = new HttpExchange { url = url };
            _exchange.Start();
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return _exchange.done; }
        }

        public float progress
        {
            get { return _exchange.progress; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>Null while running and when all went well.</summary>
        public string error
        {
            get { return isDone ? _exchange.error : null; }
        }

        public byte[] bytes
        {
            get { return isDone ? _exchange.data : new byte[0]; }
        }

        public string text
        {
            get { return isDone ? Encoding.UTF8.GetString(_exchange.data) : string.Empty; }
        }

        public Texture2D texture
        {
            get
            {
                if (_texture == null)
                {
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(bytes);
                }
                return _texture;
            }
        }

        public void Dispose()
        {
            if (!_exchange.done) _exchange.Abort();
        }

        public static string EscapeURL(string s)
        {
            return HttpExchange.Escape(s);
        }

        public static string UnEscapeURL(string s)
        {
            return HttpExchange.Unescape(s);
        }
    }

}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>Sent on a background thread by SendWebRequest; the operation it returns is done when the answer is in.</summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        HttpExchange _exchange;
        UnityWebRequestAsyncOperation _operation;

        public string url;
        public string method = kHttpVerbGET;
        public int timeout;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public bool disposeDownloadHandlerOnDispose = true;

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>A form post of the string as it is (application/x-www-form-urlencoded).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            // Sends postData unescaped, unlike Unity's two-argument Post, which URL-escapes the
            // string before encoding it as UTF-8.
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? string.Empty)) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            _exchange = new HttpExchange { url = url, method = method, timeoutSeconds = timeout };
            foreach (var h in _headers) _exchange.requestHeaders[h.Key] = h.Value;
            if (uploadHandler != null)
            {
                _exchange.body = uploadHandler.data;
                if (uploadHandler.contentType != null && !_headers.ContainsKey("Content-Type"))
                    _exchange.requestHeaders["Content-Type"] = uploadHandler.contentType;
            }
            DownloadHandler handler = downloadHandler;
            UnityWebRequestAsyncOperation op = _operation;
            // Runs on the thread-pool thread that did the exchange, so the operation's isDone
            // turns true off the main thread, unlike Unity, which completes requests within its
            // player loop.
            _exchange.onDone = x =>
            {
                if (handler != null && !x.networkError) handler.Receive(x.data);
                op.isDone = true;
            };
            _exchange.Start();
            return _operation;
        }

        public void Abort()
        {
            if (_exchange != null) _exchange.Abort();
        }

        public bool isDone
        {
            get { return _operation != null && _operation.isDone; }
        }

        public bool isNetworkError
        {
            get { return isDone && _exchange.networkError; }
        }

        public bool isHttpError
        {
            get { return isDone && !_exchange.networkError && _exchange.responseCode >= 400; }
        }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (_exchange.networkError) return _exchange.error;
                return _exchange.responseCode >= 400 ? "HTTP/1.1 " + _exchange.error : null;
            }
        }

        public long responseCode
        {
            get { return isDone && !_exchange.networkError ? _exchange.responseCode : 0; }
        }

        public float downloadProgress
        {
            get { return _exchange == null ? 0f : _exchange.progress; }
        }

        public string GetResponseHeader(string name)
        {
            if (!isDone) return null;
            foreach (var h in _exchange.responseHeaders)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        public void Dispose()
        {
            if (_exchange != null && !_exchange.done) _exchange.Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        volatile byte[] _data;

        public bool isDone
        {
            get { return _data != null; }
        }

        public byte[] data
        {
            get { return _data; }
        }

        public string text
        {
            get { return _data == null ? null : Encoding.UTF8.GetString(_data); }
        }

        // Called on the request's thread with the whole body.
        internal void Receive(byte[] body)
        {
            _data = body;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler.text;
        }
    }
}
