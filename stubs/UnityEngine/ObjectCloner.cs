// Part of the Unity engine stand-in (no Unity type): Object.Instantiate. A GameObject (or a component's GameObject) is copied
// with its children and components; each component's fields are copied as Unity serializes them (public fields of the
// project's scripts, every field of the stand-ins; arrays, lists and [Serializable] classes copied, delegates and other
// objects left to the new component's constructor), references into the copied hierarchy pointing to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const int MaxDepth = 7;

        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).m_gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(source, null, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
            MakeLive(clone);
            FrameLoop.RefreshActive(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        // The copy is built as an asset (no messages) and joins the scene once complete.
        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, true, src.transform.GetType());
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.m_placeholder = src.m_placeholder;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform;
            t.m_localPosition = src.transform.m_localPosition;
            t.m_localRotation = src.transform.m_localRotation;
            t.m_localScale = src.transform.m_localScale;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, t));
            if (parent != null)
            {
                t.m_parent = parent.transform;
                parent.transform.m_children.Add(t);
            }
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                GameObject.s_adding = go;
                Component copy;
                try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
                finally { GameObject.s_adding = null; }
                copy.m_gameObject = go;
                Behaviour b = copy as Behaviour;
                if (b != null) b.m_enabled = ((Behaviour)c).m_enabled;
                go.m_components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.m_children) CloneTree(child.m_gameObject, go, map, pairs);
            return go;
        }

        static void MakeLive(GameObject go)
        {
            go.m_isAsset = false;
            go.m_activeCached = false;
            SceneObjects.Add(go);
            foreach (Transform child in go.transform.m_children) MakeLive(child.m_gameObject);
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !standIn)) continue;
                    if (!Copyable(f.FieldType)) continue;
                    object value = f.GetValue(src);
                    if (f.IsInitOnly)
                    {
                        // A read-only list keeps the new component's own list, filled with the copied items.
                        IList own = f.GetValue(dst) as IList;
                        IList from = value as IList;
                        if (own != null && from != null && !own.IsFixedSize && !ReferenceEquals(own, from))
                        {
                            own.Clear();
                            foreach (object item in from) own.Add(CopyValue(item, map, depth));
                        }
                        continue;
                    }
                    f.SetValue(dst, CopyValue(value, map, depth));
                }
            }
        }

        // The field types Unity keeps in a copy: values, strings, engine objects, arrays and lists of them, [Serializable] classes.
        static bool Copyable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            object mapped;
            if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
            Type t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (depth >= MaxDepth) return null;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (map.TryGetValue(value, out mapped)) return mapped;
            object made;
            try { made = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { made = RuntimeHelpers.GetUninitializedObject(t); }
            map[value] = made;
            CopyFields(value, made, t, map, depth + 1);
            return made;
        }
    }
}
