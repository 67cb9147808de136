/*
 * Changes a role's depth by an integer amount through RoleController3D, and is skipped in fast
 * story mode.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("角色移动")]
    public class RoleDepthChange : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmOwnerDefault roleObject;
        [RequiredField]
        public FsmInt change;

        public override void OnEnterImpl()
        {
            GameObject role = Owner;
            // Any option other than UseOwner takes the explicitly chosen GameObject.
            if(roleObject.OwnerOption != OwnerDefaultOption.UseOwner) {
                role = roleObject.GameObject.Value;
            }
            var roleController = role.GetComponent<RoleController3D>();
            roleController.ChangeDepth(change.Value);
            Finish();
        }
    }
}
