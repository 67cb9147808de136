// Stand-in for UnityEngine.Renderer (Unity engine): keeps its materials, enabled flag and sorting; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_sharedMaterials = new Material[0];
        [System.NonSerialized] bool m_instanced;   // a copy of the object shares the materials and makes its own on first use

        public bool enabled { get; set; }

        public Renderer() { enabled = true; }

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set { if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1]; m_sharedMaterials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set { m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = false; }
        }

        // As in Unity, the first read makes this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { sharedMaterials = value; m_instanced = true; }
        }

        void Instance()
        {
            if (m_instanced) return;
            for (int i = 0; i < m_sharedMaterials.Length; i++)
                if (m_sharedMaterials[i] != null)
                {
                    Material copy = new Material(m_sharedMaterials[i]);
                    copy.name = m_sharedMaterials[i].name + " (Instance)";
                    m_sharedMaterials[i] = copy;
                }
            m_instanced = true;
        }
    }
}
