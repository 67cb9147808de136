// Stand-in for UnityEngine.SceneManagement.SceneManager, Scene and LoadSceneMode (Unity engine): no scene file is shipped.
// A load is done at the end of the frame: a single one first drops every object that DontDestroyOnLoad does not keep; then
// sceneLoaded is raised, and the host builds there the scene's objects that the code looks up. The root objects made in
// that call belong to the scene, and UnloadSceneAsync destroys them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; private set; }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, LoadSceneMode>> s_pending = new List<KeyValuePair<string, LoadSceneMode>>();
        static readonly Dictionary<string, List<GameObject>> s_roots = new Dictionary<string, List<GameObject>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("[SceneManager] LoadScene " + sceneName + " (" + mode + ")");
            s_pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.Log("[SceneManager] UnloadSceneAsync " + sceneName);
            List<GameObject> roots;
            if (s_roots.TryGetValue(sceneName, out roots))
            {
                foreach (GameObject root in roots) FrameLoop.DestroyNow(root);
                s_roots.Remove(sceneName);
            }
            return new AsyncOperation();
        }

        // At the end of the frame (FrameLoop).
        internal static void LoadPending()
        {
            while (s_pending.Count > 0)
            {
                KeyValuePair<string, LoadSceneMode> load = s_pending[0];
                s_pending.RemoveAt(0);
                if (load.Value == LoadSceneMode.Single)
                {
                    foreach (GameObject root in SceneObjects.Roots())
                        if (!root.m_dontDestroyOnLoad) FrameLoop.DestroyNow(root);
                    s_roots.Clear();
                }
                HashSet<GameObject> before = new HashSet<GameObject>(SceneObjects.Roots());
                UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
                if (handler != null) handler(new Scene(load.Key), load.Value);
                List<GameObject> made = SceneObjects.Roots().FindAll(go => !before.Contains(go));
                if (made.Count > 0) s_roots[load.Key] = made;
            }
        }

        // For tests: a new run has no scene pending or loaded (the handlers stay).
        internal static void Reset()
        {
            s_pending.Clear();
            s_roots.Clear();
        }
    }
}
