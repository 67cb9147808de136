// Stand-in for NGUI's UITexture (NGUI UI toolkit): keeps its texture; draws nothing.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}
