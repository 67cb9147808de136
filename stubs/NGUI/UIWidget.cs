// Stand-in for NGUI's UIWidget (NGUI UI toolkit): keeps size, depth, colour, alpha and pivot; draws nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    Color mColor = Color.white;

    public Color color { get { return mColor; } set { mColor = value; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width = 100;
    public int height = 100;
    public int depth;
    public Pivot pivot = Pivot.Center;

    /// <summary>Asks for a redraw: nothing is drawn, so nothing to do.</summary>
    public void MarkAsChanged()
    {
    }

    /// <summary>Sizes the widget to its image's pixels: no image is loaded, so the size stays.</summary>
    public virtual void MakePixelPerfect()
    {
    }
}
