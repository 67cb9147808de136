// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaRunnable (Unity engine): they stand for the
// device's Java side, which is not here; each call is logged and answers the default value (0, false, null for a
// string), or, where it returns a Java object, an object standing for it whose calls are logged the same way. The
// ad plug-in's mediaLoadVideo plays its reward video (stubs/Facebook/FacebookGameObject.cs).
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject
    {
        readonly string m_what;

        public AndroidJavaObject(string className, params object[] args) : this("AndroidJavaObject", className)
        {
            Debug.Log("[Android] new " + className + Args(args));
        }

        internal AndroidJavaObject(string kind, string className) { m_what = kind + "(" + className + ")"; }

        public void Call(string methodName, params object[] args) { Log("Call", methodName, args); }
        public T Call<T>(string methodName, params object[] args) { Log("Call", methodName, args); return Answer<T>(methodName); }
        public T Get<T>(string fieldName) { Log("Get", fieldName, null); return Answer<T>(fieldName); }
        public void CallStatic(string methodName, params object[] args)
        {
            Log("CallStatic", methodName, args);
            if (methodName == "mediaLoadVideo") Facebook.Unity.FacebookGameObject.instance.PlayRewardVideo();
        }
        public T CallStatic<T>(string methodName, params object[] args) { Log("CallStatic", methodName, args); return Answer<T>(methodName); }
        public T GetStatic<T>(string fieldName) { Log("GetStatic", fieldName, null); return Answer<T>(fieldName); }

        T Answer<T>(string member)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("AndroidJavaObject", m_what + "." + member) : default(T);
        }

        void Log(string how, string member, object[] args) { Debug.Log("[Android] " + m_what + "." + how + " " + member + Args(args)); }

        static string Args(object[] args)
        {
            return args == null ? "" : "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")";
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base("AndroidJavaClass", className) { }
    }
}
