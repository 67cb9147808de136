/*
 * Shows a two-button or one-button dialog through the game state's popup stack, with the map
 * blurred while it is open. Each static Show method fetches the window, records which button
 * counts as confirm, fills the labels and stores the actions. Every button handler runs its action
 * and then closes the popup. The back key picks the non-confirm button, or the middle button in
 * the one-button layout. The left and right actions are cleared on hide, while the middle action
 * stays until the next ShowMiddleLayout call replaces it.
 */
using UnityEngine;

public class UIMessageBox2 : UIWindow
{
    UILabel m_leftTxt, m_rightTxt, m_title, m_msg, m_middleTxt;
    System.Action m_leftAction, m_rightAction, m_middleAction;
    UIButton m_leftBtn, m_rightBtn, m_middleBtn;
    /// <summary>
    /// When true the left button is the confirm choice, so the back key routes to the right button.
    /// </summary>
    bool m_leftConfrim;
    bool m_middleConfirm;

    public override void OnCreate()
    {
        base.OnCreate();
        m_leftTxt = GetChildComponent<UILabel>("LeftTxt");
        m_rightTxt = GetChildComponent<UILabel>("RightTxt");
        m_middleTxt = GetChildComponent<UILabel>("MiddleTxt");
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn");
        m_rightBtn = GetChildComponent<UIButton>("RightBtn");
        m_middleBtn = GetChildComponent<UIButton>("MiddleBtn");
        m_title = GetChildComponent<UILabel>("Title");
        m_msg = GetChildComponent<UILabel>("MessageLabel");

        AddChildComponentMouseClick("LeftBtn", OnLeftBtn);
        AddChildComponentMouseClick("RightBtn", OnRightBtn);
		AddChildComponentMouseClick("CloseBtn", OnCloseBtn);
        AddChildComponentMouseClick("MiddleBtn", OnMiddleBtn);
    }

    public override void OnBackKey()
    {
        // In the single-button layout the back key acts like the middle button.
        if (m_middleConfirm)
        {
            OnMiddleBtn();
            return;
        }
        // The back key chooses the side that is not the confirm one: with left as confirm it runs
        // the right action, otherwise the left.
        if (m_leftConfrim)
        {
            OnRightBtn();
        }
        else
        {
            OnLeftBtn();
        }
    }


    /// <summary>
    /// leftAction // yes , rightAction // no
    /// </summary>
    public static void ShowLeftConfirm(string title, string msg, string leftText, string rightText, System.Action leftAction, System.Action rightAction)
    {
        UIMessageBox2 win = UIWindowManager.Singleton.GetUIWindow<UIMessageBox2>();
        win.m_leftConfrim = true;
        // Clearing the middle flag is needed because it persists from an earlier ShowMiddleLayout
        // and would otherwise take over the back key.
        win.m_middleConfirm = false;
        win.SetData(title, msg, leftText, rightText, leftAction, rightAction);
        win.m_leftBtn.gameObject.SetActive(true);
        win.m_rightBtn.gameObject.SetActive(true);
        win.m_middleBtn.gameObject.SetActive(false);
        CastleApplication.Singleton.mCurGameState.PopUpSubWindow(win);
    }

	public static void ShowRightConfirm(string title, string msg, string leftText, string rightText, System.Action leftAction, System.Action rightAction)
	{
		UIMessageBox2 win = UIWindowManager.Singleton.GetUIWindow<UIMessageBox2>();
		win.m_leftConfrim = false;
		win.m_middleConfirm = false;
		win.SetData(title, msg, leftText, rightText, leftAction, rightAction);
		win.m_leftBtn.gameObject.SetActive(true);
		win.m_rightBtn.gameObject.SetActive(true);
		win.m_middleBtn.gameObject.SetActive(false);
		CastleApplication.Singleton.mCurGameState.PopUpSubWindow(win);
	}

    public static void ShowMiddleLayout(string title, string msg, string middleText, System.Action middleAction = null)
    {
        UIMessageBox2 win = UIWindowManager.Singleton.GetUIWindow<UIMessageBox2>();
        // m_leftConfrim is left as it was, but OnBackKey checks m_middleConfirm first, so it has
        // no effect here.
        win.m_middleConfirm = true;
        // The default null replaces any earlier middle action, since OnHide does not clear this
        // field.
        win.m_middleAction = middleAction;
        win.m_msg.text = Util.GetLocalizeReplaceKey(msg);
        win.m_title.text = Localization.Get(title);
        win.m_middleTxt.text = Localization.Get(middleText);
        win.m_middleBtn.gameObject.SetActive(true);
        win.m_leftBtn.gameObject.SetActive(false);
        win.m_rightBtn.gameObject.SetActive(false);
        CastleApplication.Singleton.mCurGameState.PopUpSubWindow(win);
    }

    void SetData(string title, string msg, string leftText, string rightText, System.Action leftAction, System.Action rightAction)
    {
        // The message goes through Util.GetLocalizeReplaceKey while title and button texts go
        // through Localization.Get, so callers pass keys rather than display text.
        m_msg.text = Util.GetLocalizeReplaceKey(msg);
        m_title.text = Localization.Get(title);
        m_leftTxt.text = Localization.Get(leftText);
        m_rightTxt.text = Localization.Get(rightText);
        m_leftAction = leftAction;
        m_rightAction = rightAction;
    }

    public override void OnShow()
    {
        base.OnShow();
        MapGlobal.Blur(true);
    }

    public override void OnHide()
    {
        base.OnHide();
        MapGlobal.Blur(false);
        m_leftAction = null;
        m_rightAction = null;
    }

    void OnLeftBtn()
    {
        if (m_leftAction != null)
        {
            // The action runs before the popup closes, so it sees this window still open.
            m_leftAction();
        }
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow();
    }

    void OnRightBtn()
    {
        if (m_rightAction != null)
        {
            m_rightAction();
        }
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow();
    }

    void OnCloseBtn()
    {
        // Closes without running any action.
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow();
    }

    void OnMiddleBtn()
    {
        if (m_middleAction != null)
        {
            m_middleAction();
        }
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow();
    }
}
