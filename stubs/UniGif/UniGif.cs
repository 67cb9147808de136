// Stand-in for UniGif (GIF decoder plug-in): decodes nothing; the callback gets no frames
// (loop count -1, size 0 x 0).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
    }

    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback)
    {
        Debug.LogWarning("[UniGif] GIF not decoded (" + (bytes == null ? 0 : bytes.Length) + " bytes): no frames");
        yield return null;
        if (callback != null)
        {
            callback(new List<GifTexture>(), -1, 0, 0);
        }
    }
}
