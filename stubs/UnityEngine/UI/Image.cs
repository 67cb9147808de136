// Stand-in for UnityEngine.UI.Image (Unity engine): a maskable UI image keeping its colour; draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
    }
}
