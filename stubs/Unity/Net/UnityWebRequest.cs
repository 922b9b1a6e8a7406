// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers): real HTTP through HttpClient, run to the end inside SendWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient Client = new();
        private static string _urlMap;
        private static bool _urlMapSet;
        private readonly List<(string name, string value)> _headers = new();

        /// <summary>`from=to` URL prefixes separated by `;` (default: env UNITY_URL_MAP). A URL starting with a `from` is sent to its `to`.</summary>
        public static string UrlMap
        {
            get => _urlMapSet ? _urlMap : Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            set { _urlMap = value; _urlMapSet = true; }
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static string EscapeURL(string s) => s == null ? null : HttpUtility.UrlEncode(s, Encoding.UTF8);

        public void SetRequestHeader(string name, string value) => _headers.Add((name, value));

        /// <summary>Where the request really goes: the URL with its first matching UrlMap prefix replaced.</summary>
        public static string MapUrl(string url)
        {
            var map = UrlMap;
            if (string.IsNullOrEmpty(map) || url == null) return url;
            foreach (var entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string from = entry.Substring(0, eq).Trim(), to = entry.Substring(eq + 1).Trim();
                if (url.StartsWith(from, StringComparison.Ordinal)) return to + url.Substring(from.Length);
            }
            return url;
        }

        /// <summary>
        /// Unlike Unity, where SendWebRequest returns at once and the request completes over later
        /// frames, this stub blocks until the whole response body is read, so isDone, result,
        /// responseCode, error and downloadHandler.data are already final when the completed
        /// operation comes back.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            byte[] body = Array.Empty<byte>();
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), MapUrl(url));
                string contentType = null;
                foreach (var (name, value) in _headers)
                {
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
                    else request.Headers.TryAddWithoutValidation(name, value);
                }
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    request.Content.Headers.TryAddWithoutValidation("Content-Type",
                        contentType ?? uploadHandler.contentType ?? "application/octet-stream");
                }
                using var response = Client.Send(request);
                using (var stream = response.Content.ReadAsStream())
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                responseCode = (long)response.StatusCode;
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                else result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                responseCode = 0;
                body = Array.Empty<byte>();
                error = ConnectionMessage(e);
            }
            downloadHandler?.Receive(body);
            isDone = true;
            var op = new UnityWebRequestAsyncOperation(this);
            op.Complete();
            return op;
        }

        private static string ConnectionMessage(Exception e)
        {
            for (var x = e; x != null; x = x.InnerException)
            {
                if (x is SocketException s)
                    return s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.NoData
                        ? "Cannot resolve destination host" : "Cannot connect to destination host";
                if (x is TaskCanceledException || x is TimeoutException) return "Request timeout";
            }
            return e.Message;
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] _data;
        public bool isDone { get; private set; }
        public virtual byte[] data => _data;
        public virtual string text => _data == null ? "" : Encoding.UTF8.GetString(_data);
        internal virtual void Receive(byte[] body) { _data = body; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }
}
