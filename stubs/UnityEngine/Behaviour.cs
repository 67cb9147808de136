// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled; FrameLoop sends it Unity's messages
// (Awake, OnEnable, Start, Update, ...) when it declares them.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_awoken;
        internal bool m_onEnableCalled;     // OnEnable sent and OnDisable not yet: it takes part in the frame
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                FrameLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }
}
