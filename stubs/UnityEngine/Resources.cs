// Stand-in for UnityEngine.Resources (Unity engine): data files (.txt .json .bytes .xml .csv) load from
// <AppContext.BaseDirectory>/Resources/<path> as TextAssets, a plain prefab file (<path>.prefab, see PrefabFile) as the
// prefab it lists. Anything not shipped loads as a blank placeholder: a prefab
// asset GameObject named after the path (whose instances make on request the children and components asked for), a blank
// texture, or a new instance of the type asked for; a missing file in a folder that ships data, or a TextAsset asked for
// and not there, loads as null. A path gives the same asset each time.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_extensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load<T>(path)); }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static Object Load(string path, Type type)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            string file = DataFile(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
                return file == null ? null : Cached(path + "|text", () => new TextAsset(LastPart(path), File.ReadAllBytes(file)));
            int slash = path.LastIndexOf('/');
            if (type == typeof(Object) && slash > 0 && ShipsData(path.Substring(0, slash)))
                return null;
            if (type == typeof(Object) || type == typeof(GameObject))
                return Placeholder(path);
            if (typeof(Component).IsAssignableFrom(type))
                return Placeholder(path).GetComponent(type);
            return Cached(path + "|" + type.FullName, () => Blank(type, LastPart(path)));
        }

        static string DataFile(string path)
        {
            foreach (string ext in s_extensions)
            {
                string f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        static bool ShipsData(string folder)
        {
            string dir = Path.Combine(Root, folder);
            if (!Directory.Exists(dir)) return false;
            foreach (string ext in s_extensions)
                if (Directory.GetFiles(dir, "*" + ext).Length > 0) return true;
            return false;
        }

        static string LastPart(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

        static Object Cached(string key, Func<Object> make)
        {
            Object o;
            if (s_cache.TryGetValue(key, out o) && o != null) return o;
            o = make();
            if (o != null) s_cache[key] = o;
            return o;
        }

        static GameObject Placeholder(string path)
        {
            return (GameObject)Cached(path + "|prefab", () =>
            {
                string file = Path.Combine(Root, path + ".prefab");
                if (File.Exists(file)) return PrefabFile.Read(LastPart(path), file);
                GameObject go = new GameObject(LastPart(path), true, typeof(Transform));
                go.m_placeholder = true;
                return go;
            });
        }

        static Object Blank(Type type, string name)
        {
            Object o = null;
            if (type.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D(2, 2);
            else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            if (o != null) o.name = name;
            return o;
        }

        internal static void ClearCache() { s_cache.Clear(); }
    }
}
