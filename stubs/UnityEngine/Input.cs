// Stand-in for UnityEngine.Input and UnityEngine.KeyCode (Unity engine): a device lying flat with no key pressed.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
    }

    public enum KeyCode
    {
        Escape = 27
    }
}
