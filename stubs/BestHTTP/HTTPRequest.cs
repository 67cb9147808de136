// Stand-in for BestHTTP.HTTPRequest (BestHTTP plug-in): a request's address, verb, headers and body
// (RawData); Send hands it to HTTPManager, which makes the real request and later calls the callback on
// the main thread with the response (State Finished) or with null (a failed State, and its Exception).
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest
    {
        internal readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly OnRequestFinishedDelegate m_callback;
        internal HTTPUpdateDelegator m_delegator;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            m_callback = callback;
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }

        /// <summary>The body as it is sent.</summary>
        public byte[] RawData { get; set; }

        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        public void SetHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public HTTPRequest Send()
        {
            return HTTPManager.SendRequest(this);
        }

        internal void CallCallback()
        {
            if (m_callback != null)
                m_callback(this, Response);
        }
    }
}
