/*
 * Shows a single-button confirm box. Show stores the callbacks and texts on the window, and OnShow
 * copies the texts to the labels. The OK button runs the confirm callback, while the close button
 * and the back key run the cancel callback. Either path hides the window first and clears the
 * callback before invoking it, so each callback runs at most once per Show.
 */
using UnityEngine;

public class UIMessageBoxConfirm : UIWindow
{
    //label组件
    private UILabel m_titleTxt;
    private UILabel m_contentTxt;

    System.Action m_confirmCb;
    System.Action m_cancleCb;

    string m_content = null;
    string m_title = null;

    public static void Show(string msg, System.Action confirm, System.Action cancle, string title)
    {
        UIMessageBoxConfirm win = UIWindowManager.Singleton.GetUIWindow<UIMessageBoxConfirm>();
        win.m_confirmCb = confirm;
        win.m_cancleCb = cancle;
        win.m_content = msg;
        win.m_title = title;
        win.ShowWindow();
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_titleTxt = GetChildComponent<UILabel>("Title");
        m_contentTxt = GetChildComponent<UILabel>("MessageLabel"); 
      
        AddChildComponentMouseClick("MidBtn", OnMidButton);
        // The close button shares the back key's path, so it also runs the cancel callback.
        AddChildComponentMouseClick("CloseBtn", OnBackKey);
    }

    public override void OnBackKey()
    {
        // Hiding comes before the callback, so a callback that calls Show again reopens this
        // window after it is hidden.
        HideWindow();
        var act = m_cancleCb;
        m_cancleCb = null;
        if (act != null)
            act();
    }

    public override void OnShow()
    {
        base.OnShow();
        
        // Labels are filled at show time from fields set by Show, so the text set before
        // ShowWindow is what appears.
        m_titleTxt.text = m_title;
        m_contentTxt.text = m_content;
    }

    private void OnMidButton()
    {
        HideWindow();
        var act = m_confirmCb;
        m_confirmCb = null;
        if (act != null)
            act();
    }
}
