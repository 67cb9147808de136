// Stand-in for UnityEngine.SceneManagement.SceneManager and LoadSceneMode (Unity engine): no scene is shipped, so a single
// load drops, at the end of the frame, every object that DontDestroyOnLoad does not keep, and an additive one adds nothing.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("[SceneManager] LoadScene " + sceneName + " (" + mode + "): the scene is not shipped");
            if (mode == LoadSceneMode.Single) FrameLoop.LoadSingleScene();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.Log("[SceneManager] UnloadSceneAsync " + sceneName);
            return new AsyncOperation();
        }
    }
}
