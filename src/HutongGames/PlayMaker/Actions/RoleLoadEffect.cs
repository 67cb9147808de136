/*
 * Loads an effect prefab onto a role through RoleController3D and optionally stores the instance
 * it returns.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("加载特效")]
    public class RoleLoadEffect : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject roleObject;

        [RequiredField]
        public FsmGameObject prefab;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeResult;

        public override void OnEnter()
        {
            base.OnEnter();
            // When prefab is null, nothing loads, storeResult is left as it was, and the action
            // still finishes.
            if(prefab.Value != null)
            {
                var roleController = roleObject.Value.GetComponent<RoleController3D>();   
                GameObject obj = roleController.LoadEffect(prefab.Value);
                if(storeResult != null)
                {
                    storeResult.Value = obj;
                }
            }
            Finish();
        }
    }
}
