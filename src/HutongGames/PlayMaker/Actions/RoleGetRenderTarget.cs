/*
 * Stores the render target of a role's RoleController into an FSM GameObject variable, then
 * finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("获得rendertarget")]
    public class RoleGetRenderTarget : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject roleObject;
        [RequiredField]
        public FsmGameObject storeResult;

        public override void OnEnter()
        {
            base.OnEnter();
            var roleController = roleObject.Value.GetComponent<RoleController>();
            storeResult.Value = roleController.GetRenderTarget();
            Finish();
        }
    }
}
