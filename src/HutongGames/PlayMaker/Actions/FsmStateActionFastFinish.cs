/*
 * Base class for story actions. In fast story mode it finishes at once, calling neither
 * base.OnEnter nor OnEnterImpl. Otherwise OnEnterImpl must call Finish itself.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public abstract class FsmStateActionFastFinish : FsmStateAction
    {
        public abstract void OnEnterImpl();

        public override void OnEnter()
        {
            if(!StoryManager.Singleton.FastStory)
            {
                base.OnEnter();
                OnEnterImpl();
            }
            else
            {
                Finish();
            }
        }
    }
}
