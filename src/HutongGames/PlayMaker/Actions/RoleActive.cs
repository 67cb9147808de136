/*
 * Shows or hides a role through its RoleController3D, and is skipped in fast story mode.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("角色显示")]
    public class RoleActive : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmGameObject roleObject;
        [RequiredField]
        public FsmBool active;

        public override void OnEnterImpl()
        {
            var roleController = roleObject.Value.GetComponent<RoleController3D>();
            roleController.SetActive(active.Value);
            Finish();
        }
    }
}
