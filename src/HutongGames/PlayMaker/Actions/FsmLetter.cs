/*
 * Shows a letter window with localized sender, receiver, content and dialog, and finishes when the
 * window calls back.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("信件")]
    public class FsmLetter : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmString head;
        public FsmString sender;
        public FsmString reciever;
        [RequiredField]
        public FsmString dialog;
        [RequiredField]
        public FsmString letterConent;

        public override void OnEnterImpl()
        {
            // head is passed unlocalized, while the other four strings go through
            // Localization.Get. Finish is the window's close callback.
            UILetter.Show(head.Value, Localization.Get(sender.Value), Localization.Get(reciever.Value), Localization.Get(letterConent.Value),Localization.Get(dialog.Value), Finish);
        }
    }
}
