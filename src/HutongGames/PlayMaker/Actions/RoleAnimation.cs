/*
 * Two bases for actions that play a role animation chosen by GetAnim. RoleAnimationBase finishes
 * after waitTime, using a PrivateTimer that it ticks in OnUpdate. RoleAnimationOnceBase only
 * starts the animation and keeps the animator. Its OnEnterImpl never calls Finish, so subclasses
 * must finish it.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public abstract class RoleAnimationBase : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmGameObject roleObject;

        [RequiredField]
        public FsmFloat waitTime = 1.5f;

        private PrivateTimer m_timer;

        protected abstract int GetAnim();

        /// <summary>
        /// Drops any pending timer so that a reset action cannot later fire Finish from a stale
        /// run.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if(m_timer != null) {
                m_timer.NotifyDestroy();
                m_timer = null;
            }
        }

        public override void OnEnterImpl()
        {
            var roleController = roleObject.Value.GetComponent<RoleController>();
            roleController.ChangeAnimState(GetAnim());
            // The timer only advances in OnUpdate, so the wait counts time during which the state
            // is updating.
            m_timer = new PrivateTimer(waitTime.Value, delegate() {
                Finish();
            });
        }

        public override void OnUpdate()
        {
            if (m_timer != null)
                m_timer.Update();
        }
    }

    public abstract class RoleAnimationOnceBase : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmGameObject roleObject;

        /// <summary>
        /// Kept so that subclasses can read the animation state when deciding to finish.
        /// </summary>
        protected Animator m_animator;

        protected abstract int GetAnim();

        public override void OnEnterImpl()
        {
            var roleController = roleObject.Value.GetComponent<RoleController>();
            m_animator = roleController.m_animator;
            roleController.ChangeAnimState(GetAnim());
        }
    }
}
