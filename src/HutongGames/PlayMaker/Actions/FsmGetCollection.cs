/*
 * Gives the player a collection item. In fast story mode the item is added directly. Otherwise the
 * item window is shown and the action finishes when it closes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("获得物品")]
    public class FsmGetCollection : FsmStateAction
    {
        [RequiredField]
        public FsmInt id;

        public override void OnEnter()
        {
            base.OnEnter();

            // Fast story mode skips the window entirely, so the item must be added here.
            if(StoryManager.Singleton.FastStory)
            {
                CollectionManager.Singleton.AddCollection(id.Value);
                Finish();
                return;
            }

            UIGetCollection.Show(id.Value, delegate(){
                Finish();
            });
        }
    }
}
