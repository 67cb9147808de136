/*
 * PlayMaker state actions that show story dialog and finish the state when the player is done.
 * FsmDialog fills one dialog record, localizing the text and the speaker name, opens the
 * single-dialog window and finishes from the window's callback. FsmDialogList opens a list window
 * with two speakers, then feeds lines one at a time. Each callback advances an index and either
 * shows the next line or hides the window and finishes. The position and headChange arrays may be
 * shorter than dialog, falling back to the left side and an empty head.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// 对话状态
    /// </summary>
    [ActionCategory(ActionCategory.StateMachine)]
    [Tooltip("对话")]
    public class FsmDialog : FsmStateActionFastFinish
    {
        public FsmString head;
        [RequiredField]
        public FsmString dialog;
        public FsmString storyImage;
        [RequiredField]
        public FsmBool isLeft = true;
        public FsmString name;

        private UIDialog m_ui; 

        public override void OnEnterImpl()
        {
            UIDialogBase.DialogInfo info = new UIDialogBase.DialogInfo();
            info.head = head.Value;
            info.isLeft = isLeft.Value;
            info.dialog = Util.GetLocalizeReplaceKey(dialog.Value);
            info.callback = DialogCallback;
            // An empty or missing name falls back to the localized default speaker key.
            if (string.IsNullOrEmpty(name.Value))
            {
                info.name = Localization.Get("Rita");
            }
            else
            {
                info.name = Localization.Get(name.Value);
            }

            m_ui = UIDialog.SetInfo(info, storyImage.Value);
            m_ui.ShowWindow();
        }

        /// <summary>
        /// The window is hidden before Finish, so the state machine moves on with the dialog
        /// already closed.
        /// </summary>
        void DialogCallback()
        {
            m_ui.HideWindow(true);
            Finish();
        }
    }

    /// <summary>
    /// list对话状态
    /// </summary>
    [ActionCategory(ActionCategory.StateMachine)]
    [Tooltip("对话List")]
    public class FsmDialogList : FsmStateActionFastFinish
    {
        public FsmString name1;
        public FsmString name2;
        public FsmString head1;
        public FsmString head2;
        public FsmString storyImage;
        [RequiredField]
        [ArrayEditor(VariableType.String)]
        public FsmArray headChange;
        [RequiredField]
        [ArrayEditor(VariableType.String)]
        public FsmArray dialog;
        [RequiredField]
        [ArrayEditor(VariableType.Bool)]
        public FsmArray position;

        /// <summary>
        /// Index of the line on screen; it is reset on each entry, so re-entering the state starts
        /// from the first line.
        /// </summary>
        private int m_index = 0;
        private UIDialogList m_ui; 

        public override void OnEnterImpl()
        {
            m_index = 0;
            UIDialogBase.DialogListInfo info = new UIDialogBase.DialogListInfo();
            info.head = head1.Value;
            info.head2 = head2.Value;
            info.storyImage = storyImage.Value;
            if (string.IsNullOrEmpty(name1.Value))
            {
                info.name = Localization.Get("Rita");
            }
            else
            {
                // Like name2, name1 is localized.
                info.name = Localization.Get(name1.Value);
            }
            if (string.IsNullOrEmpty(name2.Value))
            {
                info.name2 = Localization.Get("Rita");
            }
            else
            {
                info.name2 = Localization.Get(name2.Value);
            }

            m_ui = UIDialogList.StartList(info);
            m_ui.ShowWindow();

            NextDialog();
        }

        void NextDialog()
        {
            bool isLeft;
            // Missing entries default to the left side: with three lines and two positions, the
            // third line is shown on the left.
            if(m_index < position.Length)
            {
                isLeft = (bool)position.Get(m_index);
            }
            else
            {
                isLeft = true;
            }

            // Unlike position and headChange, dialog is read without a bounds check; the callback
            // only calls this while m_index is below dialog.Length.
            string dialogString = Util.GetLocalizeReplaceKey((string)dialog.Get(m_index));
            string headString;
            if(m_index < headChange.Length)
            {
                headString = (string)headChange.Get(m_index);
            }
            else
            {
                headString = string.Empty;
            }

            m_ui.NextDialog(isLeft, dialogString, headString, DialogCallback);
        }

        void DialogCallback()
        {
            // Example with three lines: the first two callbacks move the index to 1 and 2 and show
            // each line, and the third reaches 3, hiding the window and finishing.
            ++m_index;
            if (m_index >= dialog.Length)
            {
                m_ui.HideWindow(true);
                Finish();
            }
            else
            {
                NextDialog();
            }
        }

    }

}
