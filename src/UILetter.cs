/*
 * A letter popup paired with a companion dialog. Show sets up that dialog through
 * UIDialogBase.SetInfo, fills in the letter text, sender and receiver, and then shows the letter.
 * The letter's content is typed out by a TypewriterEffect. When typing ends, or when close is
 * pressed early (which finishes typing at once), the dialog is shown. The dialog's close action
 * hides both windows, and the back key does nothing.
 */
using UnityEngine;

public class UILetter : UIDialogScale
{
    private TypewriterEffect m_typeWriter;

    private UILabel m_sender;
    private UILabel m_reciever;
    private UILabel m_content;
    private UIDialogBase m_uiBase;

    public override void OnCreate()
    {
        base.OnCreate();
        m_content = GetChildComponent<UILabel>("Content");
        m_sender = GetChildComponent<UILabel>("Sender");
        m_reciever = GetChildComponent<UILabel>("Reciever");
        AddChildComponentMouseClick("CloseBtn", OnClose);
        // The typewriter is the component on the content label.
        m_typeWriter = this.m_content.GetComponent<TypewriterEffect>();
    }

    public override void OnBackKey()
    {
    }
    public override void OnShow()
    {
        base.OnShow();
        // Clearing before Set leaves only one finished handler across reopenings, and
        // ResetToBeginning restarts the typing.
        m_typeWriter.onFinished.Clear();
        m_typeWriter.ResetToBeginning();
        EventDelegate.Set(m_typeWriter.onFinished, OnTypeFinished);
        // m_uiBase is assigned in Show before ShowWindow, so OnShow depends on being reached
        // through Show.
        m_uiBase.closeWinAction = CloseWindow;
    }

    private void CloseWindow()
    {
        m_uiBase.HideWindow();
        HideWindow();
    }

    public static void Show(string head, string sender, string reciever, string letterContent, string dialog, System.Action callback)
    {
		UIDialogBase.DialogInfo info = new UIDialogBase.DialogInfo();
        info.head = head;
        info.isLeft = true;
        info.dialog = dialog;
        info.callback = callback;
        info.name = Localization.Get("Rita");

        UILetter instance = UIWindowManager.Singleton.GetUIWindow<UILetter>();
        instance.m_uiBase = UIDialogBase.SetInfo(info);

        // Literal backslash-n pairs in the text become real line breaks.
        letterContent = letterContent.Replace("\\n", "\n");
        instance.m_content.text = letterContent;
        instance.m_sender.text = sender;
        instance.m_reciever.text = reciever;
        instance.ShowWindow();
    }
    private void OnTypeFinished()
    {
        if (!this.m_uiBase.Visible)
        {
            m_uiBase.ShowWindow();
        }
    }

    /// <summary>
    /// The close button does not close the letter. It finishes typing and reveals the dialog, and
    /// once the dialog is visible, further presses do nothing.
    /// </summary>
    private void OnClose()
    {
        if (!m_uiBase.Visible)
        {
            m_typeWriter.Finish();
            m_uiBase.ShowWindow();
        }
    }
}
