// Part of the Unity engine stand-in (no Unity type): the list of the GameObjects in the running scene, in creation order.
// Prefab assets (Resources placeholders) are not in it: they get no messages and are not found.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class SceneObjects
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static bool s_dirty;

        internal static void Add(GameObject go) { s_objects.Add(go); }

        // Destroyed objects are dropped lazily.
        internal static void Removed() { s_dirty = true; }

        internal static List<GameObject> Snapshot() { return new List<GameObject>(Live()); }

        // The list itself, for lookups that change nothing while they walk it.
        internal static List<GameObject> Live()
        {
            if (s_dirty)
            {
                s_objects.RemoveAll(o => o.m_destroyed);
                s_dirty = false;
            }
            return s_objects;
        }

        internal static List<GameObject> Roots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Snapshot())
                if (!go.m_destroyed && go.transform.parent == null) roots.Add(go);
            return roots;
        }

        internal static void Clear() { s_objects.Clear(); s_dirty = false; }
    }
}
