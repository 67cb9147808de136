// Stand-in for UnityEngine.TextAsset (Unity engine): a data file shipped under Resources, as text and as bytes.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes; }

        public byte[] bytes { get { return m_bytes; } }

        // Decoded as UTF-8 (or the encoding its byte-order mark names), without the mark.
        public string text
        {
            get { using (StreamReader r = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true)) return r.ReadToEnd(); }
        }
    }
}
