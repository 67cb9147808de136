// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the scripts' base; coroutines and Invoke are run by FrameLoop.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) { return FrameLoop.StartCoroutine(this, routine); }

        public void StopCoroutine(IEnumerator routine) { FrameLoop.StopCoroutine(this, routine, null); }
        public void StopCoroutine(Coroutine routine) { FrameLoop.StopCoroutine(this, null, routine); }

        public void Invoke(string methodName, float time) { FrameLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { FrameLoop.AddInvoke(this, methodName, time, repeatRate); }
    }
}
