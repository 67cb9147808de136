/*
 * Attaches this UI object to the first UI anchor when Start runs, resets its local scale and
 * position, then calls the subclass's Init.
 */
using UnityEngine;

namespace FsmUI
{
    public abstract class FsmUI : MonoBehaviour
    {
        protected abstract void Init();

        private void Start()
        {
            transform.parent = UIWindowManager.Singleton.UIAnchorObject[0].transform;
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            Init();
        }
    }
}
