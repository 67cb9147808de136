using System;
using UnityEngine;

/// <summary>
/// A speech box: a speaker's head, name and line, on the left or the right side. A click on the
/// box runs closeWinAction when one is set (else hides the box when there is no callback), then
/// the line's callback; one click is taken for each line shown.
/// </summary>
public class UIDialogBase : UIWindow
{
    /// <summary>
    /// One line: the head sprite, the side, the text, the speaker's name and what runs on the
    /// click.
    /// </summary>
    public class DialogInfo
    {
        public string head;
        public bool isLeft;
        public string dialog;
        public Action callback;
        public string name;
    }

    /// <summary>
    /// The two speakers of a list of lines (head/name on the left, head2/name2 on the right) and
    /// the picture behind them.
    /// </summary>
    public class DialogListInfo
    {
        public string head;
        public string head2;
        public string name;
        public string name2;
        public string storyImage;
    }

    /// <summary>
    /// Set by a window that shows the box beside itself, to close both on the click. Cleared by
    /// each SetInfo.
    /// </summary>
    public Action closeWinAction;

    private DialogInfo m_info;
    private Transform m_left;
    private Transform m_right;

    public override void OnCreate()
    {
        base.OnCreate();
        m_left = GetChildComponent<Transform>("Left");
        m_right = GetChildComponent<Transform>("Right");
        AddChildComponentMouseClick("NextBtn", OnNext);
    }

    /// <summary>
    /// Fills the shared speech box with the line; the caller shows it.
    /// </summary>
    public static UIDialogBase SetInfo(DialogInfo info)
    {
        UIDialogBase window = UIWindowManager.Singleton.GetUIWindow<UIDialogBase>();
        window.closeWinAction = null;
        window.ShowInfo(info);
        return window;
    }

    protected void ShowInfo(DialogInfo info)
    {
        m_info = info;
        m_left.gameObject.SetActive(info.isLeft);
        m_right.gameObject.SetActive(!info.isLeft);
        Transform side = info.isLeft ? m_left : m_right;

        UISprite head = side.FindChild<UISprite>("Head");
        head.gameObject.SetActive(!string.IsNullOrEmpty(info.head));
        head.spriteName = info.head;
        side.FindChild<UILabel>("Name").text = info.name;
        side.FindChild<UILabel>("Dialog").text = info.dialog;
    }

    /// <summary>
    /// Shows the picture from Resources/Image, or hides it when there is none.
    /// </summary>
    protected void ShowStoryImage(string storyImage)
    {
        UITexture image = GetChildComponent<UITexture>("StoryImage");
        if (string.IsNullOrEmpty(storyImage))
        {
            image.gameObject.SetActive(false);
        }
        else
        {
            image.gameObject.SetActive(true);
            image.mainTexture = Resources.Load<Texture>("Image/" + storyImage);
        }
    }

    private void OnNext()
    {
        DialogInfo info = m_info;
        if (info == null)
        {
            return;
        }
        m_info = null;

        Util.PlaySound("Button");
        if (closeWinAction != null)
        {
            closeWinAction();
        }
        else if (info.callback == null)
        {
            HideWindow();
        }
        if (info.callback != null)
        {
            info.callback();
        }
    }
}
