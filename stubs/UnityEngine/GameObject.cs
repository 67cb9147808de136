// Stand-in for UnityEngine.GameObject (Unity engine): a named node of the scene holding its components, with the active flags,
// tag and layer, component lookups, SendMessage and Find. A Resources placeholder (m_placeholder) makes on request the
// components and children that code written for the real prefab asks for.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_activeCached;       // its behaviours have been told they are active
        internal bool m_isAsset;            // a prefab asset: not in the scene
        internal bool m_placeholder;        // stands for a prefab that is not shipped
        internal bool m_dontDestroyOnLoad;
        Transform m_transform;

        [ThreadStatic] internal static GameObject s_adding;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, typeof(Transform)) { }

        internal GameObject(string name, bool asset, Type transformType)
        {
            this.name = name;
            m_isAsset = asset;
            s_adding = this;
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            s_adding = null;
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!asset)
            {
                SceneObjects.Add(this);
                m_activeCached = true;
            }
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in its tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_isAsset || m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            FrameLoop.RefreshActive(this);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public Component AddComponent(Type type)
        {
            if (m_destroyed) return null;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asked for " + type.Name + ", which is not a component that can be made");
                return null;
            }
            s_adding = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { s_adding = null; }
            c.m_gameObject = this;
            m_components.Add(c);
            FrameLoop.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            // A component that is not found gives null here, as in Unity, except on a placeholder,
            // where MakeForPlaceholder adds one and returns it; Unity's GetComponent never adds a
            // component.
            return MakeForPlaceholder(type);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            List<T> r = new List<T>();
            foreach (Component c in m_components) if (c is T) r.Add((T)(object)c);
            return r.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T found = FindInChildren<T>(this, includeInactive);
            if (found != null) return found;
            // When no component is found in this object or its children, a placeholder adds one to
            // this object itself, which Unity never does.
            return (T)(object)MakeForPlaceholder(typeof(T));
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            CollectInChildren(this, includeInactive, r);
            return r.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
                foreach (Component c in t.m_gameObject.m_components)
                    if (c is T) return (T)(object)c;
            return default(T);
        }

        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return default(T);
            foreach (Component c in go.m_components) if (c is T) return (T)(object)c;
            foreach (Transform child in go.m_transform.m_children)
            {
                T found = FindInChildren<T>(child.m_gameObject, includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_components) if (c is T) into.Add((T)(object)c);
            foreach (Transform child in go.m_transform.m_children) CollectInChildren(child.m_gameObject, includeInactive, into);
        }

        // In a placeholder, a component asked for and missing is added (a concrete component type only).
        Component MakeForPlaceholder(Type type)
        {
            if (!m_placeholder || m_destroyed || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return null;
            if (type == typeof(RectTransform)) return UseRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return null;
            Component c = AddComponent(type);
            // Unity leaves a serialized array or list field empty, never null.
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) == null && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
            return c;
        }

        // A UI placeholder: its Transform becomes a RectTransform in the same place of the hierarchy.
        RectTransform UseRectTransform()
        {
            Transform old = m_transform;
            s_adding = this;
            RectTransform rt;
            try { rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true); }
            finally { s_adding = null; }
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            foreach (Transform child in old.m_children) { child.m_parent = rt; rt.m_children.Add(child); }
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        // Calls the method on every MonoBehaviour of this object that has it (with no argument or the one given).
        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                FrameLoop.CallByName(mb, methodName, value);
            }
        }

        // An active object by name, or by path ("a/b": an object a with a child b; "/a/b": a is a root).
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in SceneObjects.Live())
            {
                if (go.m_destroyed || go.name != first || !go.activeInHierarchy) continue;
                if (rooted && go.m_transform.m_parent != null) continue;
                if (slash < 0) return go;
                Transform t = go.m_transform.FindExisting(path.Substring(slash + 1));
                if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in SceneObjects.Live())
                if (!go.m_destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }
}
