// Stand-in for NGUIMath (NGUI UI toolkit): the colour helper that src/ calls.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>0xRRGGBBAA to a colour.</summary>
    public static Color HexToColor(uint val)
    {
        const float inv = 1f / 255f;
        float a = (val & 0xFF) * inv;
        float b = ((val >> 8) & 0xFF) * inv;
        float g = ((val >> 16) & 0xFF) * inv;
        float r = ((val >> 24) & 0xFF) * inv;
        return new Color(r, g, b, a);
    }
}
