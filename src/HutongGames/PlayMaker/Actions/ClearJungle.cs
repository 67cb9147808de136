/*
 * Two actions that pass an integer id to JungleManager, one to clear that item and one to show it.
 * Each finishes inside OnEnter.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("清理垃圾")]
    public class FsmClearJungle : FsmStateAction
    {
        [RequiredField]
        public FsmInt id;

        public override void OnEnter()
        {
            base.OnEnter();

            JungleManager.Singleton.Clear(id.Value);
            Finish();
        }
    }

    [ActionCategory(ActionCategory.Game)]
    [Tooltip("显示垃圾")]
    public class FsmShowJungle : FsmStateAction
    {
        [RequiredField]
        public FsmInt id;

        public override void OnEnter()
        {
            base.OnEnter();

            JungleManager.Singleton.Show(id.Value);
            Finish();
        }
    }
}
