// Stand-in for UnityEngine.Animation and UnityEngine.AnimationState (Unity engine): named clip states, made when first asked for,
// that keep speed, time and whether they play; there are no clips, so lengths are 0 and time does not run.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in m_states) if (s.name == name) return s;
                AnimationState made = new AnimationState(name);
                m_states.Add(made);
                return made;
            }
        }

        public bool isPlaying { get { foreach (AnimationState s in m_states) if (s.enabled) return true; return false; } }

        public bool IsPlaying(string name)
        {
            foreach (AnimationState s in m_states) if (s.name == name) return s.enabled;
            return false;
        }

        // Plays the first (default) clip; false when there is none.
        public bool Play()
        {
            if (m_states.Count == 0) return false;
            return Play(m_states[0].name);
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            foreach (AnimationState s in m_states) if (s != state) s.enabled = false;
            state.enabled = true;
            return true;
        }

        // Stop rewinds, as in Unity.
        public void Stop() { foreach (AnimationState s in m_states) { s.enabled = false; s.time = 0f; } }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            s.enabled = false;
            s.time = 0f;
        }

        public void Sample() { }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name) { this.name = name; speed = 1f; }

        public string name { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; }
        public float time { get; set; }
        public float length { get { return 0f; } }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }
}
