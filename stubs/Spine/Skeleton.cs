// Stand-in for Spine.Skeleton and Spine.AnimationState (Spine runtime): each track keeps the name and
// loop flag of the animation set on it; nothing is posed or drawn.
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        public void SetToSetupPose()
        {
        }
    }

    public class AnimationState
    {
        readonly Dictionary<int, string> m_animations = new Dictionary<int, string>();
        readonly Dictionary<int, bool> m_loops = new Dictionary<int, bool>();

        public void SetAnimation(int trackIndex, string animationName, bool loop)
        {
            m_animations[trackIndex] = animationName;
            m_loops[trackIndex] = loop;
        }

        public void ClearTrack(int trackIndex)
        {
            m_animations.Remove(trackIndex);
            m_loops.Remove(trackIndex);
        }
    }
}
