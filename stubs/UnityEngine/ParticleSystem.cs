// Stand-in for UnityEngine.ParticleSystem (Unity engine): keeps whether it plays, its start settings and emission flag; emits nothing.
// MainModule and EmissionModule are structs that write through to their system, as in Unity.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_playing;
        Color m_startColor = Color.white;
        float m_startDelay;
        float m_startSize = 1f;
        float m_startSpeed = 5f;
        bool m_emissionEnabled = true;

        public bool isPlaying { get { return m_playing; } }
        public bool isStopped { get { return !m_playing; } }

        public float startSize { get { return m_startSize; } set { m_startSize = value; } }
        public float startSpeed { get { return m_startSpeed; } set { m_startSpeed = value; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { ForAll(withChildren, p => p.m_playing = true); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { ForAll(withChildren, p => p.m_playing = false); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

        // This system, then those on the child objects below it.
        void ForAll(bool withChildren, System.Action<ParticleSystem> action)
        {
            action(this);
            if (withChildren && transform != null) ForChildren(transform, action);
        }

        static void ForChildren(Transform t, System.Action<ParticleSystem> action)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform c = t.GetChild(i);
                foreach (ParticleSystem p in c.GetComponents<ParticleSystem>()) action(p);
                ForChildren(c, action);
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }

            public MinMaxGradient startColor { get { return new MinMaxGradient(m_system.m_startColor); } set { m_system.m_startColor = value.color; } }
            public MinMaxCurve startDelay { get { return new MinMaxCurve(m_system.m_startDelay); } set { m_system.m_startDelay = value.constant; } }
            public MinMaxCurve startSize { get { return new MinMaxCurve(m_system.m_startSize); } set { m_system.m_startSize = value.constant; } }
            public MinMaxCurve startSpeed { get { return new MinMaxCurve(m_system.m_startSpeed); } set { m_system.m_startSpeed = value.constant; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }

            public bool enabled { get { return m_system.m_emissionEnabled; } set { m_system.m_emissionEnabled = value; } }
        }

        // A constant value only (Unity's curve and random modes are not kept).
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // A single colour only.
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}
