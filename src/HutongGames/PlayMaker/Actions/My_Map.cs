/*
 * PlayMaker animator actions for the main role and the cat, each passing its chosen enum value as
 * an integer through GetAnim to a shared base. The plain variants only set the animation. The once
 * variants also watch the animator and finish the state. The role version raises an AnimSignal
 * flag on entry and finishes once that flag reads false. The cat version finishes once the
 * animator's animation integer no longer matches its own value. The role actions also write a log
 * line naming the role object and the owner.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    #region 角色动画

    /// <summary>
    /// 主角动画
    /// </summary>
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("角色动画")]
    public class RoleAnimation : RoleAnimationBase
    {
        [RequiredField]
        public EMainRoleAnimation anim; // 动画

        public override void OnEnterImpl()
        {
            base.OnEnterImpl();
            SingletonClass<RoleLog>.Singleton.AddLog(roleObject.Value.name, string.Format("{0} anim {1}", Owner.name, anim.ToString()));
        }

        protected override int GetAnim()
        {
            return (int)anim;
        }
    }

    /// <summary>
    /// 猫动画
    /// </summary>
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("猫动画")]
    public class CatAnimation : RoleAnimationBase
    {
        [RequiredField]
        public ECatAnimation anim;

        protected override int GetAnim()
        {
            return (int)anim;
        }
    }

    /// <summary>
    /// 执行一次主角动画
    /// </summary>
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("角色动画")]
    public class RoleAnimationOnce : RoleAnimationOnceBase
    {
        [RequiredField]
        public EMainRoleAnimation anim; // 动画

        public override void OnEnterImpl()
        {
            base.OnEnterImpl();
            // Raised after the base sets up the animation; OnUpdate finishes the state as soon as
            // the flag reads false again.
            m_animator.SetBool("AnimSignal", true);
            SingletonClass<RoleLog>.Singleton.AddLog(roleObject.Value.name, string.Format("{0} anim once {1}", Owner.name, anim.ToString()));
        }

        protected override int GetAnim()
        {
            return (int)anim;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (!m_animator.GetBool("AnimSignal"))
            {
                Finish();
            }
        }
    }

    /// <summary>
    /// 执行一次猫动画
    /// </summary>
    [ActionCategory(ActionCategory.Animator)]
    [Tooltip("角色动画")]
    public class CatAnimationOnce : RoleAnimationOnceBase
    {
        [RequiredField]
        public ECatAnimation anim; // 动画

        protected override int GetAnim()
        {
            return (int)anim;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Because it finishes when the integer differs, the state ends once the animator has
            // moved on to another animation value.
            if (m_animator.GetInteger("animation") != GetAnim())
            {
                Finish();
            }
        }
    }

    #endregion 角色动画
}
