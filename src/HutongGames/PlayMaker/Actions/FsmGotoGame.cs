/*
 * Spends a heart, sets the stage to 1 and enters the game. The state stays active until the game
 * calls back.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("进入游戏")]
    public class FsmGotoGame : FsmStateAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            HeartManager.UseHeart();
            GlobalVars.CurStageNum = 1;
            // Finish is stored, not called, so this state stays active until the game-finish
            // callback runs it.
            GameUtil.GameFinishCallBack = Finish;
            LoginState.Instance.GotoGame();
            GlobalVars.InvokeStarterStep(StarterStep.FinishComic);
        }
    }
}
