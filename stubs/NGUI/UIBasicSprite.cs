// Stand-in for NGUI's UIBasicSprite (NGUI UI toolkit): the base of sprites and textures; keeps flip and fill.
public class UIBasicSprite : UIWidget
{
    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
        Both,
    }

    public Flip flip = Flip.Nothing;
    public float fillAmount = 1f;
}
