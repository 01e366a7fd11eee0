// Stand-in for the Unity engine: UnityWebRequest and its handlers; requests go out for real through HttpClient.
// The setting GAME_STANDIN_SERVER (a base address, e.g. http://127.0.0.1:8731/) sends every request of WWW and UnityWebRequest
// there in place of the scheme and host the code names (the feedback server's replacement, stubs/FeedbackServer, answers there).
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
        /// <summary>
        /// All requests share one HttpClient with its default Timeout of 100 seconds. A call with
        /// timeoutSeconds 0, as every WWW request makes, is therefore still cut off after 100
        /// seconds with the error "Request timeout". In Unity's UnityWebRequest, a timeout of 0
        /// means no timeout at all.
        /// </summary>
        private static readonly HttpClient s_Client = new HttpClient();

        internal static Task<HttpResult> Send(string method, string url, byte[] body, Dictionary<string, string> headers, int timeoutSeconds = 0)
        {
            return Task.Run(async () =>
            {
                var result = new HttpResult();
                try
                {
                    string server = Environment.GetEnvironmentVariable("GAME_STANDIN_SERVER");
                    if (!string.IsNullOrEmpty(server))
                        url = server.TrimEnd('/') + new Uri(url).PathAndQuery;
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
}
