// Stand-in for BestHTTP.HTTPResponse (BestHTTP plug-in): the status, headers (names in lower case, as
// BestHTTP keeps them) and body of a finished request; DataAsTexture2D loads the body into a Texture2D.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPResponse
    {
        readonly Dictionary<string, List<string>> m_headers;
        string m_text;
        Texture2D m_texture;

        internal HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
            m_headers = headers;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public string DataAsText
        {
            get
            {
                if (m_text == null && Data != null)
                    m_text = Encoding.UTF8.GetString(Data);
                return m_text;
            }
        }

        public Texture2D DataAsTexture2D
        {
            get
            {
                if (m_texture == null && Data != null)
                {
                    m_texture = new Texture2D(0, 0);
                    m_texture.LoadImage(Data);
                }
                return m_texture;
            }
        }

        /// <summary>The values of a header, or null when the answer has none.</summary>
        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            return m_headers.TryGetValue(name.ToLowerInvariant(), out values) ? values : null;
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values = GetHeaderValues(name);
            return values == null || values.Count == 0 ? null : values[0];
        }
    }
}
