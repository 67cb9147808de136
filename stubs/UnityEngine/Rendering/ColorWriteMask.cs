// Stand-in for UnityEngine.Rendering.ColorWriteMask (Unity engine): which colour channels a draw writes, with Unity's values.
namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum ColorWriteMask
    {
        Alpha = 1,
        Blue = 2,
        Green = 4,
        Red = 8,
        All = 15
    }
}
