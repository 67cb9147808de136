// Stand-in for UnityEngine.Texture (Unity engine): an image's size; holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
