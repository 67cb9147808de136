// Stand-in for NGUI's UILabel (NGUI UI toolkit): keeps its text, font size and gradient; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
    string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize = 16;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}
