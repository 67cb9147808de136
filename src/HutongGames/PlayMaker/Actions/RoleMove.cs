/*
 * Walks a role to a 2D target through its RoleMover. It sets the move speed and a move animation,
 * and hands the mover OnMoveEnd as its end callback. OnMoveEnd restores the speed, switches to
 * idle and finishes, and it is the only path to Finish besides the early exit for a target already
 * reached. In fast story mode the base class finishes without moving.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Role)]
    [Tooltip("角色移动")]
    public class RoleMove : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmVector2 target;
        [RequiredField]
        public FsmOwnerDefault roleObject;


        [RequiredField]
        public FsmBool isRouting;

        /// <summary>
        /// A plain float, not an FSM variable. It sets both the mover's SPEED and the animator's
        /// playback speed.
        /// </summary>
        [RequiredField]
        public float speed = 1;
        [RequiredField]
        public ERoleAnimCommon moveAnim = ERoleAnimCommon.walk;
        /// <summary>
        /// The mover's SPEED before this move, put back by OnMoveEnd.
        /// </summary>
        private float originSpeed;

        private RoleMover m_role;
        private RoleController m_roleController;

        /// <summary>
        /// Clears the mover reference so that a reset action does not keep the previous role.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_role = null;
        }
        

        public override void OnEnterImpl()
        {
            GameObject role = Owner;
            if (roleObject.OwnerOption != OwnerDefaultOption.UseOwner)
            {
                role = roleObject.GameObject.Value;
            }

            m_role = role.GetComponent<RoleMover>();
            m_roleController = role.GetComponent<RoleController>();

            // The distance between the role's current position and the target. For example, pos
            // (10,5) and target (10,5.005) give a magnitude of 0.005, which is under 0.01, so the
            // action finishes at once.
            Vector2 dis = m_roleController.pos - target.Value;
            
            // The original speed is saved so OnMoveEnd can restore it after the move. A target
            // within 0.01 finishes at once, without changing speed or animation.
            originSpeed = m_role.SPEED;
            if(dis.magnitude < 0.01f)
            {
                OnMoveEnd();
                return;
            }

            // The mover receives the target, the start flag, the end callback, the routing flag
            // and the speed before the animation changes.
            m_role.target = target.Value;
            m_role.signalStartMove = true;
            m_role.moveEndCallback = OnMoveEnd;
            m_role.isRouting = isRouting.Value;
            m_role.SPEED = speed;

            // moveAnim is a common animation id converted to this role's own value.
            m_roleController.ChangeAnimState(m_roleController.CommonToSpecifyAnimationValue(moveAnim));
            if(m_roleController.m_animator != null) {
                // The animator runs at the move speed. For example, speed 2 plays the walk twice
                // as fast. OnMoveEnd sets it back to 1, not to its earlier value.
                m_roleController.m_animator.speed = speed;
            }
            // When this role uses routing and the target cell, with its coordinates truncated to
            // int, is not walkable, an error is logged but the move still goes ahead.
            if(m_roleController.TestRouting())
            {
                if(!MapGlobal.MainMap.IsInRouting((int)target.Value.x, (int)target.Value.y)) {
                    Debug.LogError(string.Format("注意，角色的移动目标不在可行走范围,{0},{1},{2}",Owner.name,(int)target.Value.x,(int)target.Value.y));
                    // Only an owner whose name starts with this prefix turns off the main role's
                    // idle FSM.
                    if(Owner.name.StartsWith("FSMMainRoleIdle")){
                        MapGlobal.MainRole.IdleFsmEnable = false;
                        SingletonClass<RoleLog>.Singleton.AddLog("RoleMove IdleFsmEnable false");
                    }
                }
            }
			
			// The log takes the moved role's name as its key and the Owner's name in its text.
			SingletonClass<RoleLog>.Singleton.AddLog(m_roleController.gameObject.name,string.Format("{0} move ({1},{2})", Owner.name, (int)target.Value.x, (int)target.Value.y));

        }

        /// <summary>
        /// Called by the mover when the move ends, or directly for a target already reached. In
        /// that case SPEED is set back to the value just read.
        /// </summary>
        private void OnMoveEnd()
        {
            m_role.SPEED = originSpeed;
            // Finish runs after the idle animation is set, so the next state's animation change
            // is not overwritten by idle.
            m_roleController.ChangeAnimState(m_roleController.CommonToSpecifyAnimationValue(ERoleAnimCommon.idle));
            if(m_roleController.m_animator != null) {
                m_roleController.m_animator.speed = 1;
            }
            Finish();
        }
    }
}
