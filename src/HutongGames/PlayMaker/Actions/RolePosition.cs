/*
 * Places a role at a 2D position at once, updates its transform, warns when the cell is not
 * walkable, logs the move and finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("设置角色位置")]
    public class RolePosition : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault roleObject;

        [RequiredField]
        public FsmVector2 pos;
        

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject role = Owner;
            // Any option other than UseOwner places the explicitly chosen GameObject instead of
            // the FSM owner.
            if (roleObject.OwnerOption != OwnerDefaultOption.UseOwner)
            {
                role = roleObject.GameObject.Value;
            }

            var roleController = role.GetComponent<RoleController>();
            roleController.pos = pos.Value;
            // Setting pos alone does not move the object. UpdateTransform applies it.
            roleController.UpdateTransform();

            // The walkable check only logs. The role stays at pos even when the cell is not
            // walkable.
            if(roleController.TestRouting()) {
                if(!MapGlobal.MainMap.IsInRouting((int)pos.Value.x, (int)pos.Value.y)) {
                    Debug.LogError("注意，设置的角色位置不在可行走范围," + Owner.name);
                }
            }
			
			// The moved role's name is the log key, and the coordinates are truncated to int.
			SingletonClass<RoleLog>.Singleton.AddLog(roleController.gameObject.name,string.Format("{0} set pos({1},{2})", Owner.name, (int)pos.Value.x, (int)pos.Value.y));
            Finish();
        }
    }
}
