/*
 * Tells the role's render space to destroy its items after hideTime, and finishes from that
 * delay's callback.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("删除道具")]
    public class RoleDestroyItem : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject role;
        [RequiredField]
        public FsmFloat hideTime;

        public override void OnEnter()
        {
            base.OnEnter();
            var roleController = role.Value.GetComponent<RoleController3D>();
            roleController.role3DRenderSpace.DelayDestroyItems(hideTime.Value, delegate(){
                Finish();
            });
        }
    }
}
