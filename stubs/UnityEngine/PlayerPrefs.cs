// Stand-in for UnityEngine.PlayerPrefs (Unity engine): ints, floats and strings by key, written through to
// <Application.persistentDataPath>/PlayerPrefs.json on every change. Reload() reads the file again (a restart, for tests).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Data
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static Data s_data;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Data Current
        {
            get
            {
                if (s_data == null) Reload();
                return s_data;
            }
        }

        public static void Reload()
        {
            lock (s_lock)
            {
                Data d = null;
                if (File.Exists(FilePath))
                {
                    try { d = JsonConvert.DeserializeObject<Data>(File.ReadAllText(FilePath)); }
                    catch (JsonException e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
                }
                s_data = d ?? new Data();
            }
        }

        public static void Save()
        {
            lock (s_lock) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Current, Formatting.Indented));
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { lock (s_lock) { int v; return Current.ints.TryGetValue(key, out v) ? v : defaultValue; } }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { lock (s_lock) { float v; return Current.floats.TryGetValue(key, out v) ? v : defaultValue; } }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { lock (s_lock) { string v; return Current.strings.TryGetValue(key, out v) ? v : defaultValue; } }

        public static void SetInt(string key, int value) { lock (s_lock) { Remove(key); Current.ints[key] = value; Save(); } }
        public static void SetFloat(string key, float value) { lock (s_lock) { Remove(key); Current.floats[key] = value; Save(); } }
        public static void SetString(string key, string value) { lock (s_lock) { Remove(key); Current.strings[key] = value ?? ""; Save(); } }

        public static bool HasKey(string key)
        {
            lock (s_lock) return Current.ints.ContainsKey(key) || Current.floats.ContainsKey(key) || Current.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key) { lock (s_lock) { Remove(key); Save(); } }

        public static void DeleteAll() { lock (s_lock) { s_data = new Data(); Save(); } }

        static void Remove(string key)
        {
            Current.ints.Remove(key);
            Current.floats.Remove(key);
            Current.strings.Remove(key);
        }
    }
}
