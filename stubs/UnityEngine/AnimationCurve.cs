// Stand-in for UnityEngine.AnimationCurve (Unity engine): src only holds one in a field, so it has no keys.
namespace UnityEngine
{
    public class AnimationCurve
    {
    }
}
