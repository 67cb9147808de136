/*
 * Ends a story: it re-enables the map and its HUD items, finishes, destroys the owning FSM object,
 * then notifies the map and StoryManager.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("剧情结束")]
    public class FsmStoryFinish : FsmStateAction
    {
        public override void OnEnter()
        {
            MapGlobal.MapEnable = true;
            SingletonClass<HudManager>.Instance.ShowMapItems();
            Finish();
            // The Owner is destroyed after Finish, and the notifications follow in the same call.
            GameObject.Destroy(Owner);
            MapGlobal.NotifyStoryFinish();
            StoryManager.Singleton.NotifyStoryFinish();
        }
    }
}
