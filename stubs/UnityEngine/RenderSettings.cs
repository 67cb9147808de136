// Stand-in for UnityEngine.RenderSettings (Unity engine): keeps the scene's ambient light colour.
namespace UnityEngine
{
    public static class RenderSettings
    {
        static Color s_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static Color ambientLight { get { return s_ambientLight; } set { s_ambientLight = value; } }
    }
}
