// Stand-in for UnityEngine.Material (Unity engine): a shader and the property values set on it (floats, ints, colours, textures), kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        int m_renderQueue = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_renderQueue = source.m_renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { m_floats[name] = value; }
        public float GetFloat(string name) { float v; return m_floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInt(string name, int value) { m_floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { m_colors[name] = value; }
        public Color GetColor(string name) { Color v; return m_colors.TryGetValue(name, out v) ? v : new Color(0f, 0f, 0f, 0f); }
        public void SetTexture(string name, Texture value) { m_textures[name] = value; }
        public Texture GetTexture(string name) { Texture v; return m_textures.TryGetValue(name, out v) ? v : null; }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (KeyValuePair<string, float> p in source.m_floats) m_floats[p.Key] = p.Value;
            foreach (KeyValuePair<string, Color> p in source.m_colors) m_colors[p.Key] = p.Value;
            foreach (KeyValuePair<string, Texture> p in source.m_textures) m_textures[p.Key] = p.Value;
        }
    }
}
