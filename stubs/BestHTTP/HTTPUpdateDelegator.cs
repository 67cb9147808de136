// Stand-in for BestHTTP.HTTPUpdateDelegator (BestHTTP plug-in): the MonoBehaviour made on the first send,
// kept across scenes, whose Update calls HTTPManager.OnUpdate each frame, so that the callbacks of
// finished requests run on the main thread.
using UnityEngine;

namespace BestHTTP
{
    public sealed class HTTPUpdateDelegator : MonoBehaviour
    {
        public static HTTPUpdateDelegator Instance { get; private set; }

        public static void CheckInstance()
        {
            if (Instance == null)
            {
                GameObject go = new GameObject("HTTP Update Delegator");
                Instance = go.AddComponent<HTTPUpdateDelegator>();
                DontDestroyOnLoad(go);
            }
        }

        void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
