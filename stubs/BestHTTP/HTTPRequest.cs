// Stand-in for BestHTTP.HTTPRequest (BestHTTP plug-in): a request's address, verb, headers and body
// (RawData, or form fields); Send hands it to HTTPManager, which makes the real request and later calls
// Callback on the main thread.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest
    {
        internal readonly Dictionary<string, List<string>> m_headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        internal readonly List<BinaryField> m_binaryFields = new List<BinaryField>();

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
            ConnectTimeout = TimeSpan.FromSeconds(20);
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>The body as it is sent; when set, the form fields are not sent.</summary>
        public byte[] RawData { get; set; }

        /// <summary>The longest time from sending to the end of the answer; then State is TimedOut.</summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>The longest time to open the connection; then State is ConnectionTimedOut.</summary>
        public TimeSpan ConnectTimeout { get; set; }

        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        public void AddHeader(string name, string value)
        {
            List<string> values;
            if (!m_headers.TryGetValue(name, out values))
                m_headers[name] = values = new List<string>();
            values.Add(value);
        }

        public void SetHeader(string name, string value)
        {
            m_headers[name] = new List<string> { value };
        }

        /// <summary>A form field; the form is sent url-encoded, or as multipart when binary data is added.</summary>
        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName, string mimeType)
        {
            m_binaryFields.Add(new BinaryField { Name = fieldName, Content = content, FileName = fileName, MimeType = mimeType });
        }

        public HTTPRequest Send()
        {
            return HTTPManager.SendRequest(this);
        }

        internal void CallCallback()
        {
            if (Callback != null)
                Callback(this, Response);
        }

        internal sealed class BinaryField
        {
            public string Name;
            public byte[] Content;
            public string FileName;
            public string MimeType;
        }
    }
}
