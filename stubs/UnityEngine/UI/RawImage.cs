// Stand-in for UnityEngine.UI.RawImage (Unity engine): a UI image keeping its texture; draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
