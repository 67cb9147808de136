// Stand-in for UnityEngine.Animator (Unity engine): keeps its parameters and the state played on each layer; Play/CrossFade
// change the state at once and call the StateMachineBehaviours it holds (OnStateExit of the old state, OnStateEnter of the new).
// The controller asset's part that code waits for comes from a plain prefab file: the state entered when the animator is
// enabled, and the transitions of layer 0, taken each frame on a trigger or the end of the state's clip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> m_triggers = new Dictionary<string, bool>();
        readonly Dictionary<int, string> m_states = new Dictionary<int, string>();

        // Stand-in only: the behaviours the controller asset would hold; the host or a test adds them.
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        // Stand-in only, read from a prefab file: the controller's default state and its transitions.
        internal string defaultState;
        internal List<Transition> transitions = new List<Transition>();
        float m_stateTime;

        // From a state to another, when the trigger is set or the clip of exitTime seconds has played (each condition
        // given must hold).
        [Serializable]
        internal class Transition
        {
            public string from;
            public string to;
            public string trigger;
            public float exitTime = -1f;
        }

        public Animator() { speed = 1f; }

        void OnEnable()
        {
            if (defaultState == null) return;
            m_triggers.Clear();
            Enter(defaultState, 0);
        }

        void Update()
        {
            m_stateTime += Time.deltaTime * speed;
            string current;
            m_states.TryGetValue(0, out current);
            foreach (Transition t in transitions)
            {
                bool set;
                if (t.from != current) continue;
                if (t.trigger != null && !(m_triggers.TryGetValue(t.trigger, out set) && set)) continue;
                if (t.exitTime >= 0f && m_stateTime < t.exitTime) continue;
                if (t.trigger != null) m_triggers[t.trigger] = false;
                Enter(t.to, 0);
                return;
            }
        }

        public float speed { get; set; }

        public void SetBool(string name, bool value) { m_bools[name] = value; }
        public bool GetBool(string name) { bool v; return m_bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { m_ints[name] = value; }
        public int GetInteger(string name) { int v; return m_ints.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { m_floats[name] = value; }
        public float GetFloat(string name) { float v; return m_floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetTrigger(string name) { m_triggers[name] = true; }
        public void ResetTrigger(string name) { m_triggers[name] = false; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(stateName, layer); }

        public void CrossFade(string stateName, float transitionDuration) { CrossFade(stateName, transitionDuration, -1, 0f); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { CrossFade(stateName, transitionDuration, layer, 0f); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Enter(stateName, layer); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string name;
            m_states.TryGetValue(layerIndex, out name);
            return new AnimatorStateInfo(name);
        }

        // Layer -1 ("any") is layer 0 here.
        void Enter(string stateName, int layer)
        {
            if (layer < 0) layer = 0;
            string old;
            if (m_states.TryGetValue(layer, out old))
            {
                AnimatorStateInfo oldInfo = new AnimatorStateInfo(old);
                foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateExit(this, oldInfo, layer);
            }
            m_states[layer] = stateName;
            if (layer == 0) m_stateTime = 0f;
            AnimatorStateInfo info = new AnimatorStateInfo(stateName);
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateEnter(this, info, layer);
        }
    }
}
