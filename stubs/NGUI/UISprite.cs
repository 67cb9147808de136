// Stand-in for NGUI's UISprite (NGUI UI toolkit): keeps its sprite name; draws nothing.
public class UISprite : UIBasicSprite
{
    public string spriteName;
}
