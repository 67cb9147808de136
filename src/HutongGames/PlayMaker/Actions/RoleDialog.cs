/*
 * PlayMaker action that shows or hides a role's dialog object and sets its localized text. OnEnter
 * first applies the requested visibility to any existing dialog. When showing and the role has
 * none yet, it loads the dialog prefab asynchronously, and a frame later instantiates it as a
 * child of the role, records it in the role's dialogTrans and sets its text. An existing dialog is
 * moved to the role's position and updated at once. In every branch, Finish is called only after
 * the text is set or the dialog is hidden.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// 角色说话
	/// </summary>
    [ActionCategory(ActionCategory.GameLogic)]
    [Tooltip("角色说话")]
    public class RoleDialog : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject roleObject = null;

        public FsmString dialog = null;

        [RequiredField]
        public FsmBool visible = true;

        private void OnLoadFinished(GameObject prefab)
        {
            //务必通过协程等待几帧后再行调用 因为PlayMakerFSM的Awake中现实化了Variables 需要一定的时间 如果在OnLoadFinished中直接调用这里的代码则会导致NPE
            CastleApplication.Singleton.StartCoroutine(LoadFinishProgress(prefab));
        }

        private IEnumerator LoadFinishProgress(GameObject prefab)
        {
            yield return 0;
            GameObject newRole = GameObject.Instantiate(prefab) as GameObject;
            newRole.name = prefab.name;
            newRole.transform.parent = roleObject.Value.transform;
            newRole.transform.localScale = Vector3.one;

            // Storing the new object in dialogTrans lets later OnEnter calls reuse it instead of
            // loading the prefab again.
            RoleController roleController = roleObject.Value.GetComponent<RoleController>();
            roleController.dialogTrans = newRole.transform;

            MainRoleDialog newRoleCode = newRole.GetComponent<MainRoleDialog>();
            newRoleCode.roleTransform = roleController.transform;


            newRole.transform.position = roleController.transform.position;
            // Placement, text and Finish happen on separate frames, and Finish comes only after
            // the text is set.
            yield return 0;

            SetDialog(newRole.transform);
            yield return 0;

            Finish();
        }

		public override void OnEnter() 
        {
            base.OnEnter();
            RoleController roleController = roleObject.Value.GetComponent<RoleController>();
            // Visibility is applied before the branch, so hiding works even when no dialog exists,
            // because SetDialogVisible ignores a null transform.
            SetDialogVisible(roleController.dialogTrans, visible.Value);
            if (visible.Value)
            {
                if (roleController.dialogTrans == null)
                {
                    CastleApplication.Singleton.LoadAsync(
                        "Map/UI/RoleDialog",
                        OnLoadFinished);
                }
                else
                {
                    // A reused dialog is moved to the role's current world position before its
                    // text changes.
                    roleController.dialogTrans.position = roleController.transform.position;
                    SetDialog(roleController.dialogTrans);
                    Finish();
                }
            }
            else
            {
                Finish();
            }
		}

        private void SetDialog(Transform dialogTrans)
        {
            // dialog.Value is used as a localization key, not as the displayed text.
            dialogTrans.GetComponent<MainRoleDialog>().SetDialog(Localization.Get(dialog.Value));
        }

        public static void SetDialogVisible(Transform dialogTrans, bool b)
        {
            if (dialogTrans != null)
            {
                dialogTrans.gameObject.SetActive(b);
            }
        }
        
	}
}
