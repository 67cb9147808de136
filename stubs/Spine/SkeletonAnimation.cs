// Stand-in for SkeletonAnimation (Spine runtime for Unity): keeps its skeleton and the animation state
// that is set; draws nothing.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
    public Spine.AnimationState state = new Spine.AnimationState();

    Spine.Skeleton m_skeleton = new Spine.Skeleton();

    public Spine.Skeleton Skeleton { get { return m_skeleton; } }

    public void Update()
    {
    }
}
