// Stand-in for UnityEngine.WaitForSeconds, WaitForSecondsRealtime and WaitForEndOfFrame (Unity engine): what a coroutine
// yields to wait; FrameLoop reads them.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float m_seconds;
        public WaitForSecondsRealtime(float time) { m_seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
