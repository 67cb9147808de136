/*
 * Opens the rename window, passing whether the pet's name is being changed, and finishes only when
 * the window's callback fires.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("改名")]
    public class FsmChangeName : FsmStateAction
    {
        [RequiredField]
        public FsmBool isChangePetName;

        public override void OnEnter()
        {
            base.OnEnter();

            UIChangeName.Show(delegate() {
                Finish();
            },isChangePetName.Value);
        }
    }
}
