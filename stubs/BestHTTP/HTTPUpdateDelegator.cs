// Stand-in for BestHTTP.HTTPUpdateDelegator (BestHTTP plug-in): the MonoBehaviour made on the first send,
// kept across scenes, whose Update calls HTTPManager.OnUpdate each frame, so that the callbacks of
// finished requests run on the main thread.
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        internal static HTTPUpdateDelegator s_instance;

        public static void CheckInstance()
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("HTTP Update Delegator");
                s_instance = go.AddComponent<HTTPUpdateDelegator>();
                DontDestroyOnLoad(go);
            }
        }

        void Update()
        {
            HTTPManager.OnUpdate(this);
        }
    }
}
