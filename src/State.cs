using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One state of the application (LoginState: the castle map, GameState: a stage), made once by
/// BaseApplication.CreateState and entered with InitState / left with DeInitState.
/// A state also keeps its pop-up windows: m_popUpWindow is the window on top, the windows under it
/// (opened before a sub window came over them) wait in a stack and come back, in order, as the
/// windows over them close.
/// </summary>
public class State
{
    /// <summary>
    /// The pop-up window on top, or null when none is open.
    /// </summary>
    protected UIWindow m_popUpWindow;

    // The pop-up windows under m_popUpWindow, the last one right under it.
    private List<UIWindow> m_underWindows = new List<UIWindow>();

    /// <summary>
    /// How many pop-up windows are open under the top one.
    /// </summary>
    public int SubWindowCount
    {
        get { return m_underWindows.Count; }
    }

    /// <summary>
    /// Once, when BaseApplication makes the state.
    /// </summary>
    public virtual void OnCreate()
    {
    }

    /// <summary>
    /// Each time the application changes to this state.
    /// </summary>
    public void InitState()
    {
        Debug.Log("Enter state " + GetType().Name);
        DoInitState();
    }

    /// <summary>
    /// Each time the application has changed to another state: the pop-up windows are closed.
    /// </summary>
    public void DeInitState()
    {
        Debug.Log("Leave state " + GetType().Name);
        CloseAllPopUpWindow();
        DoDeInitState();
    }

    public virtual void DoInitState()
    {
    }

    public virtual void DoDeInitState()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void OnGUI()
    {
    }

    public virtual void OnBackKey()
    {
    }

    /// <summary>
    /// After Match3Application.LoadLevel has loaded a scene.
    /// </summary>
    public virtual void OnLoadLevel()
    {
    }

    public virtual void PopUpStoreUI()
    {
    }

    public virtual void PopUpStageInfo()
    {
    }

    public UIWindow GetPopUpWindow()
    {
        return m_popUpWindow;
    }

    /// <summary>
    /// Shows the window as the only pop-up: the ones open before are hidden.
    /// </summary>
    public virtual void PopUpWindow(UIWindow pWindow)
    {
        if (pWindow == null)
        {
            return;
        }
        for (int i = m_underWindows.Count - 1; i >= 0; i--)
        {
            if (m_underWindows[i] != pWindow)
            {
                m_underWindows[i].HideWindow();
            }
        }
        m_underWindows.Clear();
        if (m_popUpWindow != null && m_popUpWindow != pWindow)
        {
            m_popUpWindow.HideWindow();
        }
        m_popUpWindow = pWindow;
        pWindow.ShowWindow();
    }

    /// <summary>
    /// Shows the window over the current pop-up, which stays open under it.
    /// </summary>
    public void PopUpSubWindow(UIWindow pWindow)
    {
        if (pWindow == null || pWindow == m_popUpWindow)
        {
            return;
        }
        // A window already open lower down moves to the top.
        m_underWindows.Remove(pWindow);
        if (m_popUpWindow != null)
        {
            m_underWindows.Add(m_popUpWindow);
        }
        m_popUpWindow = pWindow;
        pWindow.ShowWindow();
    }

    /// <summary>
    /// Closes the top pop-up window; the one under it becomes the top. bClose hides the window
    /// (false only forgets it), bCloseAfterHide destroys it once hidden. False when no pop-up was
    /// open.
    /// </summary>
    public virtual bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
    {
        if (m_popUpWindow == null)
        {
            return false;
        }
        UIWindow window = m_popUpWindow;
        if (m_underWindows.Count > 0)
        {
            m_popUpWindow = m_underWindows[m_underWindows.Count - 1];
            m_underWindows.RemoveAt(m_underWindows.Count - 1);
        }
        else
        {
            m_popUpWindow = null;
        }

        if (bClose)
        {
            if (bCloseAfterHide)
            {
                window.HideWindow(() =>
                {
                    if (UIWindowManager.Singleton != null)
                    {
                        UIWindowManager.Singleton.DestroyWindow(window);
                    }
                });
            }
            else
            {
                window.HideWindow();
            }
        }
        return true;
    }

    /// <summary>
    /// Closes every pop-up window, top first.
    /// </summary>
    public void CloseAllPopUpWindow()
    {
        while (m_popUpWindow != null)
        {
            ClosePopUpWindow(true, false);
        }
    }
}
