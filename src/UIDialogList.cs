using System;

/// <summary>
/// A talk between two speakers over a story picture: StartList sets the speakers, then each
/// NextDialog shows one line on the left (first speaker) or the right (second speaker).
/// </summary>
public class UIDialogList : UIDialogBase
{
    private DialogListInfo m_listInfo;

    public static UIDialogList StartList(DialogListInfo info)
    {
        UIDialogList window = UIWindowManager.Singleton.GetUIWindow<UIDialogList>();
        window.closeWinAction = null;
        window.m_listInfo = info;
        window.ShowStoryImage(info.storyImage);
        return window;
    }

    /// <summary>
    /// A head that is not empty replaces the speaker's head for this line; the callback runs on
    /// the click.
    /// </summary>
    public void NextDialog(bool isLeft, string dialog, string head, Action callback)
    {
        DialogInfo info = new DialogInfo();
        info.isLeft = isLeft;
        info.dialog = dialog;
        info.callback = callback;
        info.name = isLeft ? m_listInfo.name : m_listInfo.name2;
        if (!string.IsNullOrEmpty(head))
        {
            info.head = head;
        }
        else
        {
            info.head = isLeft ? m_listInfo.head : m_listInfo.head2;
        }
        ShowInfo(info);
    }
}
