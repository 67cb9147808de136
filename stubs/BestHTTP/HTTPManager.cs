// Stand-in for BestHTTP.HTTPManager (BestHTTP plug-in): SendRequest makes the real request over
// System.Net.Http on a worker thread; OnUpdate, called each frame by HTTPUpdateDelegator, runs the
// callbacks of the requests finished since, on the main thread. A request sent under an earlier
// delegator (a run of the game that has ended) is dropped, as its process would be gone.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        // BestHTTP's defaults: the longest time to open the connection (then State is ConnectionTimedOut)
        // and from sending to the end of the answer (then State is TimedOut).
        static readonly TimeSpan s_connectTimeout = TimeSpan.FromSeconds(20);
        static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(60);
        static readonly Queue<HTTPRequest> s_finished = new Queue<HTTPRequest>();

        /// <summary>Kept as set; each request of the stand-in opens its own connection.</summary>
        public static bool KeepAliveDefaultValue = true;

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            HTTPUpdateDelegator.CheckInstance();
            request.m_delegator = HTTPUpdateDelegator.s_instance;
            request.State = HTTPRequestStates.Processing;
            Task.Run(() => Process(request));
            return request;
        }

        internal static void OnUpdate(HTTPUpdateDelegator delegator)
        {
            HTTPRequest[] finished;
            lock (s_finished)
            {
                finished = s_finished.ToArray();
                s_finished.Clear();
            }
            foreach (HTTPRequest request in finished)
            {
                if (!ReferenceEquals(request.m_delegator, delegator))
                    continue;
                try
                {
                    request.CallCallback();
                }
                catch (Exception ex)
                {
                    Debug.LogError("[BestHTTP] callback of " + request.Uri + " threw: " + ex);
                }
            }
        }

        static async Task Process(HTTPRequest request)
        {
            SocketsHttpHandler handler = new SocketsHttpHandler { ConnectTimeout = s_connectTimeout, UseCookies = false };
            CancellationTokenSource timeout = new CancellationTokenSource(s_timeout);
            try
            {
                using (HttpClient client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
                using (HttpRequestMessage message = BuildMessage(request))
                using (HttpResponseMessage answer = await client.SendAsync(message, timeout.Token))
                {
                    byte[] data = await answer.Content.ReadAsByteArrayAsync(timeout.Token);
                    Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>();
                    AddHeaders(headers, answer.Headers);
                    AddHeaders(headers, answer.Content.Headers);
                    request.Response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data, headers);
                    request.State = HTTPRequestStates.Finished;
                }
            }
            catch (Exception ex)
            {
                request.Response = null;
                request.Exception = ex;
                if (timeout.IsCancellationRequested)
                    request.State = HTTPRequestStates.TimedOut;
                else if (HasTimeout(ex))
                    request.State = HTTPRequestStates.ConnectionTimedOut;
                else
                    request.State = HTTPRequestStates.Error;
            }
            finally
            {
                timeout.Dispose();
            }
            lock (s_finished)
                s_finished.Enqueue(request);
        }

        static HttpRequestMessage BuildMessage(HTTPRequest request)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.MethodType.ToString().ToUpperInvariant()), request.Uri);
            if (request.RawData != null)
                message.Content = new ByteArrayContent(request.RawData);
            foreach (KeyValuePair<string, string> header in request.m_headers)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    continue;
                // Content headers (Content-Type, ...) go on the body.
                if (message.Content == null)
                    message.Content = new ByteArrayContent(new byte[0]);
                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        static void AddHeaders(Dictionary<string, List<string>> headers, System.Net.Http.Headers.HttpHeaders from)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> header in from)
            {
                string name = header.Key.ToLowerInvariant();
                List<string> values;
                if (!headers.TryGetValue(name, out values))
                    headers[name] = values = new List<string>();
                values.AddRange(header.Value);
            }
        }

        static bool HasTimeout(Exception ex)
        {
            for (; ex != null; ex = ex.InnerException)
                if (ex is TimeoutException)
                    return true;
            return false;
        }
    }
}
