// Stand-in for UnityEngine.Texture2D (Unity engine): keeps its pixels in memory; LoadImage reads only the size of a PNG or JPEG,
// EncodeToPNG writes a real uncompressed PNG, EncodeToJPG a JPEG frame holding only the size (no JPEG encoder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        int m_width;
        int m_height;
        Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipmap flag is ignored and no mip levels are kept, whereas Unity's Texture2D builds
        /// a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }
        public override int width { get { return m_width; } set { } }
        public override int height { get { return m_height; } set { } }

        void Resize(int w, int h)
        {
            m_width = Math.Max(0, w);
            m_height = Math.Max(0, h);
            m_pixels = new Color[m_width * m_height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }

        // Copies from the screen; nothing is drawn, so the region reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>
        /// Apply does nothing here, as no graphics card copy exists to update; in Unity it uploads
        /// the pixel changes made since the last call.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Compress leaves the pixels and format as they are, unlike Unity, which converts the
        /// texture to a compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // Takes the size from a PNG (IHDR) or JPEG (SOF) header; the pixels are not decoded and read as clear.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (data == null || !(ReadPngSize(data, out w, out h) || ReadJpegSize(data, out w, out h))) return false;
            Resize(w, h);
            return true;
        }

        static bool ReadPngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 24 || d[0] != 0x89 || d[1] != (byte)'P' || d[2] != (byte)'N' || d[3] != (byte)'G') return false;
            w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
            h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            return true;
        }

        static bool ReadJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (i + 8 >= d.Length) return false;
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            byte[] scan = raw.ToArray();

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            List<byte> ihdr = new List<byte>();
            AddInt(ihdr, m_width); AddInt(ihdr, m_height);
            ihdr.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", ihdr.ToArray());
            WriteChunk(png, "IDAT", StoredZlib(scan));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        /// <summary>
        /// The quality argument is ignored here, while in Unity it sets the JPEG compression
        /// quality from 1 to 100.
        /// </summary>
        public byte[] EncodeToJPG(int quality)
        {
            return new byte[]
            {
                0xFF, 0xD8,
                0xFF, 0xC0, 0x00, 0x0B, 0x08, (byte)(m_height >> 8), (byte)m_height, (byte)(m_width >> 8), (byte)m_width, 0x01, 0x01, 0x11, 0x00,
                0xFF, 0xD9
            };
        }

        static void AddInt(List<byte> b, int v) { b.Add((byte)(v >> 24)); b.Add((byte)(v >> 16)); b.Add((byte)(v >> 8)); b.Add((byte)v); }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            List<byte> len = new List<byte>();
            AddInt(len, data.Length);
            s.Write(len.ToArray(), 0, 4);
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            List<byte> crc = new List<byte>();
            AddInt(crc, (int)Crc32(body));
            s.Write(crc.ToArray(), 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFFu;
        }

        // A zlib stream of uncompressed ("stored") deflate blocks.
        static byte[] StoredZlib(byte[] data)
        {
            MemoryStream z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            int pos = 0;
            do
            {
                int n = Math.Min(65535, data.Length - pos);
                bool last = pos + n >= data.Length;
                z.WriteByte((byte)(last ? 1 : 0));
                z.WriteByte((byte)n); z.WriteByte((byte)(n >> 8));
                z.WriteByte((byte)~n); z.WriteByte((byte)(~n >> 8));
                z.Write(data, pos, n);
                pos += n;
            } while (pos < data.Length);
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            uint adler = (b << 16) | a;
            z.WriteByte((byte)(adler >> 24)); z.WriteByte((byte)(adler >> 16)); z.WriteByte((byte)(adler >> 8)); z.WriteByte((byte)adler);
            return z.ToArray();
        }
    }
}
