/*
 * Turns a role toward a 2D direction in OnEnter and finishes on the first update after that.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("角色方向")]
    public class RoleLookAt : FsmStateAction
    {
        [RequiredField]
        public FsmVector2 dir;
        [RequiredField]
        public FsmGameObject roleObject;

        public override void OnEnter()
        {
            base.OnEnter();

            var roleController = roleObject.Value.GetComponent<RoleController>();
            roleController.LookAt(dir.Value);   
        }

        /// <summary>
        /// Finishing in OnUpdate delays the state change by at least one update after the role
        /// turns.
        /// </summary>
        public override void OnUpdate()
        {
            Finish();
        }
    }
}
