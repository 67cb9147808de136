// Stand-in for UnityEngine.Input and UnityEngine.KeyCode (Unity engine): a device lying flat with no key pressed,
// but for a key a test presses (TestPressKey): down in the next frame, up in the one after.
namespace UnityEngine
{
    public static class Input
    {
        static KeyCode? s_pressed;
        static int s_downFrame;

        public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
        public static bool GetKeyDown(KeyCode key) { return s_pressed == key && Time.s_frameCount == s_downFrame; }
        public static bool GetKeyUp(KeyCode key) { return s_pressed == key && Time.s_frameCount == s_downFrame + 1; }

        public static void TestPressKey(KeyCode key)
        {
            s_pressed = key;
            s_downFrame = Time.s_frameCount + 1;
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }
}
