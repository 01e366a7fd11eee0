// Stand-in for the Unity engine: UnityWebRequest and its handlers; requests go out for real through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class HttpResult
    {
        internal long code;
        internal byte[] data;
        internal string error;
        internal bool connectionError;
        internal Dictionary<string, string> headers = new Dictionary<string, string>();
    }

    internal static class HttpTransport
    {
        private static readonly HttpClient s_Client = new HttpClient();

        internal static Task<HttpResult> Send(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds = 0)
        {
            return Task.Run(async () =>
            {
                var result = new HttpResult();
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    string contentType = null;
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                                contentType = h.Value;
                            else
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        if (contentType != null)
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (var cts = new System.Threading.CancellationTokenSource())
                    {
                        if (timeoutSeconds > 0)
                            cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                        using (HttpResponseMessage response = await s_Client.SendAsync(request, cts.Token).ConfigureAwait(false))
                        {
                            result.code = (long)response.StatusCode;
                            result.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            foreach (var h in response.Headers)
                                result.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                            foreach (var h in response.Content.Headers)
                                result.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                            if (!response.IsSuccessStatusCode)
                                result.error = "HTTP/1.1 " + result.code + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    Exception inner = e;
                    while (inner.InnerException != null)
                        inner = inner.InnerException;
                    result.connectionError = true;
                    result.error = e is TaskCanceledException ? "Request timeout" : inner.Message;
                }
                return result;
            });
        }

        internal static string DecodeText(byte[] data, Dictionary<string, string> headers)
        {
            if (data == null)
                return "";
            Encoding enc = Encoding.UTF8;
            string ct;
            if (headers != null && headers.TryGetValue("CONTENT-TYPE", out ct))
            {
                int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    try { enc = Encoding.GetEncoding(ct.Substring(i + 8).Trim('"', ' ', ';')); }
                    catch (ArgumentException) { }
                }
            }
            return enc.GetString(data);
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal Dictionary<string, string> m_Headers;

        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Data; }
        protected virtual string GetText() { return m_Data == null ? "" : HttpTransport.DecodeText(m_Data, m_Headers); }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler != null ? www.downloadHandler.text : null; }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }
        public float progress { get { return 1f; } }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
        private Task<HttpResult> m_Task;
        private UnityWebRequestAsyncOperation m_Operation;
        private HttpResult m_Result;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        // The response is taken in when the request is looked at after it has finished.
        private HttpResult Finished
        {
            get
            {
                if (m_Result == null && m_Task != null && m_Task.IsCompleted)
                {
                    m_Result = m_Task.Result;
                    if (downloadHandler != null)
                    {
                        downloadHandler.m_Data = m_Result.data;
                        downloadHandler.m_Headers = m_Result.headers;
                        downloadHandler.isDone = true;
                    }
                    if (m_Operation != null)
                        m_Operation.SetDone();
                }
                return m_Result;
            }
        }

        public bool isDone { get { return Finished != null; } }
        public long responseCode { get { HttpResult r = Finished; return r != null ? r.code : -1; } }
        public string error { get { HttpResult r = Finished; return r != null ? r.error : null; } }
        public bool isNetworkError { get { HttpResult r = Finished; return r != null && r.connectionError; } }
        public bool isHttpError { get { HttpResult r = Finished; return r != null && !r.connectionError && r.code >= 400; } }
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public ulong downloadedBytes { get { HttpResult r = Finished; return r != null && r.data != null ? (ulong)r.data.Length : 0; } }
        public ulong uploadedBytes { get { return uploadHandler != null && uploadHandler.data != null && isDone ? (ulong)uploadHandler.data.Length : 0; } }

        public Result result
        {
            get
            {
                HttpResult r = Finished;
                if (r == null) return Result.InProgress;
                if (r.connectionError) return Result.ConnectionError;
                if (r.code >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }

        public void SetRequestHeader(string name, string value) { m_RequestHeaders[name] = value; }
        public string GetRequestHeader(string name) { string v; return m_RequestHeaders.TryGetValue(name, out v) ? v : null; }

        public string GetResponseHeader(string name)
        {
            HttpResult r = Finished;
            string v;
            return r != null && r.headers.TryGetValue(name.ToUpperInvariant(), out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders() { HttpResult r = Finished; return r != null ? r.headers : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Task != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its sending cannot be retried.");
            var headers = new Dictionary<string, string>(m_RequestHeaders);
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = uploadHandler.contentType;
            m_Task = HttpTransport.Send(method, url, uploadHandler != null ? uploadHandler.data : null, headers, timeout);
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            // The frame waits for the response, so the operation is done (and its completed event raised) on the main thread.
            m_Task.Wait();
            HttpResult done = Finished;
            return m_Operation;
        }

        public void Abort() { }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
            request.uploadHandler = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] data = formData != null ? formData.data : null;
            request.uploadHandler = new UploadHandlerRaw(data != null && data.Length > 0 ? data : null);
            if (formData != null)
                foreach (var h in formData.headers)
                    request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s ?? ""); }
    }
}
