// Stand-in for UnityEngine.YieldInstruction and UnityEngine.Coroutine (Unity engine): a running coroutine, a stack of
// nested enumerators with what it waits for; stepped by FrameLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, RealtimeSeconds, EndOfFrame, UntilDone }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal Wait m_wait;
        internal object m_waitFor;
        internal double m_waitUntil;
        internal int m_yieldFrame;
        internal bool m_yieldedAtEndOfFrame;
        internal bool m_done;

        internal Coroutine() { }
    }
}
