using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Packing of texts kept in the save (the downloaded config): GZip, then base64.
/// </summary>
public static class ZipHelper
{
    /// <summary>
    /// The UTF-8 text packed in a base64 GZip string.
    /// </summary>
    public static string GZipDecompressString(string compressed)
    {
        if (string.IsNullOrEmpty(compressed))
        {
            return string.Empty;
        }
        byte[] data = Convert.FromBase64String(compressed);
        using (MemoryStream input = new MemoryStream(data))
        using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
        using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
