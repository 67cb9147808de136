// Stand-in for UnityEngine.WWW (Unity engine): a GET of a file:// address (read at once) or an http(s) one (System.Net.Http,
// in the background; isDone tells when it ended). text, bytes, error, texture and responseHeaders (keys upper-case, as Unity has them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        sealed class Result
        {
            public byte[] bytes = new byte[0];
            public string error;
            public Dictionary<string, string> headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Requests here fail after 30 seconds, with the exception's message as error; Unity's WWW
        /// sets no such limit.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<Result> m_task;
        Texture2D m_texture;

        public WWW(string url)
        {
            this.url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                m_task = Task.FromResult(Failed("Malformed URL: " + url));
            else if (uri.IsFile)
                m_task = Task.FromResult(ReadFile(uri.LocalPath));
            else if (uri.Scheme == "http" || uri.Scheme == "https")
                m_task = Task.Run(() => Get(uri));
            else
                m_task = Task.FromResult(Failed("Unsupported URL: " + url));
        }

        public string url { get; private set; }
        public bool isDone { get { return m_task.IsCompleted; } }
        Result Done { get { return m_task.IsCompleted ? m_task.Result : null; } }

        public byte[] bytes { get { Result r = Done; return r == null ? new byte[0] : r.bytes; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string error { get { Result r = Done; return r == null ? null : r.error; } }
        public Dictionary<string, string> responseHeaders { get { Result r = Done; return r == null ? new Dictionary<string, string>() : r.headers; } }

        // The size read from the PNG/JPEG data, as the Texture2D stand-in keeps it.
        public Texture2D texture
        {
            get
            {
                // The texture is built once and kept, so a read before isDone keeps an image
                // loaded from no bytes; Unity makes a new Texture2D on each read.
                if (m_texture == null)
                {
                    m_texture = new Texture2D(2, 2);
                    m_texture.LoadImage(bytes);
                }
                return m_texture;
            }
        }

        static Result Failed(string message) { Result r = new Result(); r.error = message; return r; }

        static Result ReadFile(string path)
        {
            try
            {
                Result r = new Result();
                r.bytes = File.ReadAllBytes(path);
                return r;
            }
            catch (Exception e) { return Failed("Couldn't open file " + path + ": " + e.Message); }
        }

        static async Task<Result> Get(Uri uri)
        {
            try
            {
                using (HttpResponseMessage response = await s_client.GetAsync(uri).ConfigureAwait(false))
                {
                    Result r = new Result();
                    r.bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    r.headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) r.headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!response.IsSuccessStatusCode) r.error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return r;
                }
            }
            catch (Exception e) { return Failed(e.Message); }
        }
    }
}
