// Stand-in for UnityEngine.Application (Unity engine): an Android device. Language from the environment variable
// CASTLE_LANGUAGE (a SystemLanguage name), else the current culture, else English; persistentDataPath is the folder named by
// CASTLE_DATA, else a temporary folder made for the process; Quit ends FrameLoop.Run; logMessageReceived is raised by Debug.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        internal static bool s_quitRequested;
        static string s_persistentDataPath;
        static SystemLanguage? s_language;

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string identifier { get { return "com.castle.standin"; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    string dir = Environment.GetEnvironmentVariable("CASTLE_DATA");
                    if (string.IsNullOrEmpty(dir))
                        dir = Path.Combine(Path.GetTempPath(), "castle-data-" + Process.GetCurrentProcess().Id);
                    Directory.CreateDirectory(dir);
                    s_persistentDataPath = Path.GetFullPath(dir).TrimEnd('/', '\\');
                }
                return s_persistentDataPath;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                if (s_language == null) s_language = FindLanguage();
                return s_language.Value;
            }
        }

        static SystemLanguage FindLanguage()
        {
            SystemLanguage lang;
            string env = Environment.GetEnvironmentVariable("CASTLE_LANGUAGE");
            if (!string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out lang)) return lang;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (culture.TwoLetterISOLanguageName == "zh")
            {
                string n = culture.Name;
                return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO")
                    ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            }
            while (!culture.IsNeutralCulture && !Equals(culture, CultureInfo.InvariantCulture)) culture = culture.Parent;
            if (Enum.TryParse(culture.EnglishName, out lang) && lang != SystemLanguage.Unknown) return lang;
            return SystemLanguage.English;
        }

        /// <summary>
        /// Only logs the URL, while Unity hands it to the device to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }

        public static void Quit()
        {
            Debug.Log("[Application] Quit");
            s_quitRequested = true;
        }

        // Unity's old single-scene load, as SceneManager does it.
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            SceneManagement.SceneManager.LoadScene(levelName, SceneManagement.LoadSceneMode.Single);
            // The returned operation reports isDone at once, though the scene load waits for the
            // end of the frame; in Unity, isDone stays false until the load finishes.
            return new AsyncOperation();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler == null) return;
            try { handler(condition, stackTrace, type); }
            catch (Exception) { }
        }
    }
}
