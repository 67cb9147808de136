/*
 * Provides a message box kept as a static instance, which is created on demand and reused by every
 * static Show call. MessageMode turns the mid, left and right buttons on or off. It uses button
 * positions cached in OnCreate to place the OK and cancel buttons. Show sets up a single OK button
 * and a callback that runs when the window hides. ShowConfirm and ShowConfirmAsWindow set up two
 * buttons whose actions run on click, and they differ only in whether the game state's popup stack
 * shows the window or ShowWindow does.
 */
using UnityEngine;

/// <summary>
/// 显示提示信息工具
/// </summary>
public class UIMessageBox : UIWindow
{
    public enum ButtonMode
    {
        LeftOk_RightCancle = 0,
        LeftCancel_RightOK = 1,
        JustOK = 2
    }

    //label组件
    private UILabel m_msgLabel;
    private UILabel m_titleLabel;
    //点击OK后的回调函数
    System.Action m_finishedFunc;
    /// <summary>
    /// m_mid is a one-shot action for the OK button; m_left and m_right stay set until replaced.
    /// </summary>
    System.Action m_left, m_right, m_mid;

    private UILabel m_leftTxt, m_rightTxt;

    /// <summary>
    /// Assigned in OnCreate; the static methods use it as the single shared box.
    /// </summary>
    static UIMessageBox m_Inistance;
    private int m_storeSize = 30; /// 文字字号

    public UIButton m_leftBtn;
    public UIButton m_rightBtn;
    public UIButton m_midBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_Inistance = this;
        m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn");
 
        m_midBtn = GetChildComponent<UIButton>("MidBtn");
        m_rightBtn = GetChildComponent<UIButton>("RightBtn");
        m_titleLabel = GetChildComponent<UILabel>("Title");

        m_leftTxt = m_leftBtn.transform.FindComponent<UILabel>();
        m_rightTxt = m_rightBtn.transform.FindComponent<UILabel>();

        AddChildComponentMouseClick("MidBtn", OnMidButton);
        AddChildComponentMouseClick("LeftBtn", OnLeftButton);
        AddChildComponentMouseClick("RightBtn", OnRightButton);

        // These cached positions are the base layout that MessageMode restores or swaps.
        m_leftBtnPos = m_leftBtn.transform.localPosition;
        m_rightBtnPos = m_rightBtn.transform.localPosition;
    }

    private Vector3 m_leftBtnPos;
    private Vector3 m_rightBtnPos;


    /// <summary>
    /// 设置按钮模式
    /// </summary>
    public static ButtonMode MessageMode
    {
        get
        {
            return m_btmode;
        }

        set
        {
            m_btmode = value;
            // After creating the window the setter dereferences m_Inistance with no further check,
            // so window creation has to have assigned it.
            if (m_Inistance == null || m_Inistance.m_midBtn == null)
                UIWindowManager.Singleton.CreateWindow<UIMessageBox>();

            // JustOK does not touch the two side buttons' positions, so a swap left by an earlier
            // LeftOk_RightCancle call stays in place.
            if (m_btmode == ButtonMode.JustOK)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(true);
                m_Inistance.m_leftBtn.gameObject.SetActive(false);
                m_Inistance.m_rightBtn.gameObject.SetActive(false);
            }
            else if (m_btmode == ButtonMode.LeftCancel_RightOK)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(false);
                m_Inistance.m_leftBtn.gameObject.SetActive(true);
                m_Inistance.m_rightBtn.gameObject.SetActive(true);
                m_Inistance.m_leftBtn.transform.localPosition = m_Inistance.m_leftBtnPos;
                m_Inistance.m_rightBtn.transform.localPosition = m_Inistance.m_rightBtnPos;
            }
            else if (m_btmode == ButtonMode.LeftOk_RightCancle)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(false);
                m_Inistance.m_leftBtn.gameObject.SetActive(true);
                m_Inistance.m_rightBtn.gameObject.SetActive(true);
                // The buttons swap places: with a left button cached at x = -100 and a right one
                // at x = 100, m_leftBtn moves to 100, so the left handler sits on the right side
                // of the box.
                m_Inistance.m_leftBtn.transform.localPosition = m_Inistance.m_rightBtnPos;
                m_Inistance.m_rightBtn.transform.localPosition = m_Inistance.m_leftBtnPos;
            }
        }
    }

    /// <summary>
    /// Static, so the mode persists between showings until a Show method sets it again.
    /// </summary>
    private static ButtonMode m_btmode = ButtonMode.JustOK;

    /// <param name="issub">是否压入堆栈，默认true。设为false时，关闭该窗口后，无法返回原界面</param>
    public static void Show(string msg, bool issub = true, System.Action func = null, string title = "UIMessageTitle")
    {
        if (m_Inistance == null)
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();

        // This always selects the single-button layout.
        MessageMode = ButtonMode.JustOK;
        m_Inistance.SetString(msg);
        // The callback is run from OnHide, not from the OK click.
        m_Inistance.SetFunc(func);
        // Sub-windows are pushed onto the game state's popup stack, so closing returns to the
        // previous screen; issub false uses PopUpWindow instead.
        if (issub)
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(m_Inistance);
        else
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_Inistance);
        if (m_Inistance.m_titleLabel != null)
        {
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }

    public static void SetMidButtonAction(System.Action mid)
    {
        // No null check is made here, so the box must already exist; the action is cleared after
        // one OK click.
        m_Inistance.m_mid = mid;
    }

    public static void ShowConfirm(string msg, bool issub = true, System.Action left = null, System.Action right = null, string leftTxt = "", string rightTxt = "", string title = "UIMessageTitle")
    {
        if (m_Inistance == null)
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();

        MessageMode = ButtonMode.LeftCancel_RightOK;
        m_Inistance.SetString(msg);

        m_Inistance.m_left = left;
        m_Inistance.m_right = right;


        // An empty leftTxt or rightTxt leaves the label text from the previous call in place.
        if (m_Inistance.m_leftTxt != null && !string.IsNullOrEmpty(leftTxt))
        {
            m_Inistance.m_leftTxt.text = leftTxt;
        }
        if (m_Inistance.m_rightTxt != null && !string.IsNullOrEmpty(rightTxt))
        {
            m_Inistance.m_rightTxt.text = rightTxt;
        }

        if (issub)
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(m_Inistance);
        else
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_Inistance);

        if (m_Inistance.m_titleLabel != null)
        {
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }

    public static void ShowConfirmAsWindow(string msg,  System.Action left = null, System.Action right = null, string leftTxt = "", string rightTxt = "", string title = "UIMessageTitle")
    {
        if (m_Inistance == null)
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();

        MessageMode = ButtonMode.LeftCancel_RightOK;
        m_Inistance.SetString(msg);

        m_Inistance.m_left = left;
        m_Inistance.m_right = right;


        if (m_Inistance.m_leftTxt != null && !string.IsNullOrEmpty(leftTxt))
        {
            m_Inistance.m_leftTxt.text = leftTxt;
        }
        if (m_Inistance.m_rightTxt != null && !string.IsNullOrEmpty(rightTxt))
        {
            m_Inistance.m_rightTxt.text = rightTxt;
        }

        // Shown directly with ShowWindow rather than through the game state's popup stack.
        m_Inistance.ShowWindow();
        if (m_Inistance.m_titleLabel != null)
        {
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }
    /// <summary>
    /// The current size is saved into m_storeSize before the new size is set.
    /// </summary>
    public static void SetFontSize(int size)
    {
        m_Inistance.m_storeSize = m_Inistance.m_msgLabel.fontSize;
        m_Inistance.m_msgLabel.fontSize = size;
    }

    public void SetFunc(System.Action func)
    {
        m_finishedFunc = func;
    }
    public void SetString(string str)
    {
        m_msgLabel.text = str;
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
        // The callback is taken and cleared before it runs, so a callback that opens a new box and
        // sets a new callback keeps that new one.
        var func = m_finishedFunc;
        m_finishedFunc = null;
        if (func != null)
            func();
    }
    
    public void OnMidButton()
    {
        if (m_mid != null)
        {
            var act = m_mid;
            m_mid = null;
            act();
        }

        // The popup closes after the action, whether or not an action was set.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
    }

    /// <summary>
    /// The left and right handlers only run their action and leave the popup open, so closing is up
    /// to the action.
    /// </summary>
    public void OnLeftButton()
    {
        if (m_left != null)
        {
            m_left();
        }
    }

    public void OnRightButton()
    {
        if (m_right != null)
        {
            m_right();
        }
    }

    public override void OnBackKey()
    {
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
    }
}
