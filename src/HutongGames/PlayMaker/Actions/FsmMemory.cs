/*
 * Shows a memory window with a head, a localized dialog and two image names, and finishes when the
 * window calls back.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("回忆")]
    public class FsmMemory : FsmStateActionFastFinish
    {
        [RequiredField]
        public FsmString head;
        [RequiredField]
        public FsmString dialog;
        [RequiredField]
        public FsmString storyImage;
        [RequiredField]
        public FsmString blackImage;

        public override void OnEnterImpl()
        {
            // Only dialog is localized. The image names are passed as they are.
            UIMemory.Show(head.Value, Localization.Get(dialog.Value), storyImage.Value, blackImage.Value, Finish);
        }
    }
}
