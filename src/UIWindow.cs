using System;
using UnityEngine;

/// <summary>
/// Base of every window. A window is a plain object holding its prefab instance (mUIObject), which
/// UIWindowManager parents under one of the UI or game-area anchors. ShowWindow and HideWindow play
/// the tweens on the prefab's root as the show and hide effect; the state runs
/// Hide -> PlayingShowEffect -> Show -> PlayingHideEffect -> Hide, and a window whose root has no
/// tween passes the effect states at once.
/// </summary>
public class UIWindow
{
    /// <summary>
    /// Which root the window lives under: the UI root (NGUIRootUI) or the game area
    /// (NGUIRootGameArea).
    /// </summary>
    public enum WindowCamera
    {
        UICamera,
        GameCamera
    }

    public GameObject mUIObject;

    /// <summary>
    /// The prefab the window was made from; the class name unless the creator named another.
    /// </summary>
    public string prefabName;

    public UIWindowStateEnum uiWindowState = UIWindowStateEnum.Hide;

    /// <summary>
    /// Set by UIWindowManager when the window is created.
    /// </summary>
    public WindowCamera windowCamera;

    // One-shot callbacks, run when the next show or hide has finished its effect.
    private Action m_showCallback;
    private Action m_hideCallback;

    // The root tweens of the current effect, and how many of them are still playing.
    private UITweener[] m_effects;
    private int m_effectPlaying;

    public virtual UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public virtual WindowCamera GetDefaultCamera()
    {
        return WindowCamera.UICamera;
    }

    /// <summary>
    /// The camera that draws this window, for turning its positions into screen positions.
    /// </summary>
    public Camera CurCamera
    {
        get { return UIWindowManager.Singleton.GetCamera(windowCamera); }
    }

    /// <summary>
    /// True while showing or shown; setting it shows or hides the window.
    /// </summary>
    public bool Visible
    {
        get
        {
            return uiWindowState == UIWindowStateEnum.Show || uiWindowState == UIWindowStateEnum.PlayingShowEffect;
        }
        set
        {
            if (value)
            {
                ShowWindow();
            }
            else
            {
                HideWindow();
            }
        }
    }

    #region overrides
    /// <summary>
    /// Once, right after the prefab instance is made (still hidden).
    /// </summary>
    public virtual void OnCreate()
    {
    }

    /// <summary>
    /// When a show starts, after the object is activated and before the effect plays.
    /// </summary>
    public virtual void OnShow()
    {
    }

    /// <summary>
    /// When a hide starts, before the effect plays; the object is still active.
    /// </summary>
    public virtual void OnHide()
    {
    }

    /// <summary>
    /// Every frame while the window is not hidden (also during its effects).
    /// </summary>
    public virtual void OnUpdate()
    {
    }

    public virtual void OnShowEffectPlayOver()
    {
    }

    public virtual void OnHideEffectPlayOver()
    {
    }

    /// <summary>
    /// When UIWindowManager destroys the window.
    /// </summary>
    public virtual void OnCloseWindow()
    {
    }

    /// <summary>
    /// The back key: the pop-up window of the current state is closed, another window hides.
    /// </summary>
    public virtual void OnBackKey()
    {
        State state = BaseApplication.BaseSingleton != null ? BaseApplication.BaseSingleton.mCurGameState : null;
        if (state != null && state.GetPopUpWindow() == this)
        {
            state.ClosePopUpWindow();
        }
        else
        {
            HideWindow();
        }
    }
    #endregion

    /// <summary>
    /// Shows the window; the callback runs once the show effect is over (at once when the window
    /// is already shown). A hide still playing is finished first.
    /// </summary>
    public void ShowWindow(Action callback = null)
    {
        if (callback != null)
        {
            m_showCallback += callback;
        }
        if (uiWindowState == UIWindowStateEnum.Show)
        {
            RunCallback(ref m_showCallback);
            return;
        }
        if (uiWindowState == UIWindowStateEnum.PlayingShowEffect)
        {
            return;
        }
        if (uiWindowState == UIWindowStateEnum.PlayingHideEffect)
        {
            HideEffectOver();
        }

        mUIObject.SetActive(true);
        uiWindowState = UIWindowStateEnum.PlayingShowEffect;
        OnShow();
        // OnShow may have hidden the window again.
        if (uiWindowState == UIWindowStateEnum.PlayingShowEffect)
        {
            PlayEffect(true);
        }
    }

    /// <summary>
    /// Hides the window; bImmediately skips the hide effect. A show still playing is finished
    /// first.
    /// </summary>
    public void HideWindow(bool bImmediately = false)
    {
        if (uiWindowState == UIWindowStateEnum.Hide)
        {
            RunCallback(ref m_hideCallback);
            return;
        }
        if (uiWindowState == UIWindowStateEnum.PlayingHideEffect)
        {
            if (bImmediately)
            {
                HideEffectOver();
            }
            return;
        }
        if (uiWindowState == UIWindowStateEnum.PlayingShowEffect)
        {
            ShowEffectOver();
            // A show callback may have hidden the window already.
            if (uiWindowState != UIWindowStateEnum.Show)
            {
                return;
            }
        }

        uiWindowState = UIWindowStateEnum.PlayingHideEffect;
        OnHide();
        if (uiWindowState != UIWindowStateEnum.PlayingHideEffect)
        {
            return;
        }
        if (bImmediately)
        {
            HideEffectOver();
        }
        else
        {
            PlayEffect(false);
        }
    }

    /// <summary>
    /// Hides the window; the callback runs once it is hidden (at once when it already is).
    /// </summary>
    public void HideWindow(Action callback, bool bImmediately = false)
    {
        if (callback != null)
        {
            m_hideCallback += callback;
        }
        HideWindow(bImmediately);
    }

    /// <summary>
    /// Runs the callback once, when the next show is over.
    /// </summary>
    public void SetShowWindowCallback(Action callback)
    {
        m_showCallback += callback;
    }

    /// <summary>
    /// Runs the callback once, when the next hide is over.
    /// </summary>
    public void SetHideWindowCallback(Action callback)
    {
        m_hideCallback += callback;
    }

    #region children
    public T GetChildComponent<T>(string componentName) where T : Component
    {
        return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
    }

    /// <summary>
    /// Finds the child by name anywhere under the window and adds the callback to its clicks.
    /// </summary>
    public Transform AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
    {
        Transform component = UIToolkits.FindChild(mUIObject.transform, componentName);
        UIToolkits.AddChildComponentMouseClick(component.gameObject, callback);
        return component;
    }

    /// <summary>
    /// As AddChildComponentMouseClick, giving the child's button.
    /// </summary>
    public UIButton AddButtonClick(string componentName, EventDelegate.Callback callback)
    {
        Transform component = AddChildComponentMouseClick(componentName, callback);
        return component.GetComponent<UIButton>();
    }

    protected static UnityEngine.Object Instantiate(UnityEngine.Object original)
    {
        return UnityEngine.Object.Instantiate(original);
    }

    protected static void Destroy(UnityEngine.Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }
    #endregion

    #region effect
    /// <summary>
    /// Plays the tweens on the root forward (show, from their start) or backward (hide); the
    /// effect is over when the last one has finished, or at once when there is none.
    /// </summary>
    private void PlayEffect(bool forward)
    {
        m_effects = mUIObject.activeInHierarchy ? mUIObject.GetComponents<UITweener>() : new UITweener[0];
        m_effectPlaying = m_effects.Length;
        for (int i = 0; i < m_effects.Length; i++)
        {
            EventDelegate.Add(m_effects[i].onFinished, OnEffectTweenFinished);
            if (forward)
            {
                // Reset first, so a tween left at its end does not finish as it starts; again
                // after, to start from "from" now that it plays forward.
                m_effects[i].ResetToBeginning();
                m_effects[i].PlayForward();
                if (m_effects[i].enabled)
                {
                    m_effects[i].ResetToBeginning();
                }
            }
            else
            {
                m_effects[i].PlayReverse();
            }
        }
        if (m_effectPlaying == 0)
        {
            EffectOver();
        }
    }

    private void OnEffectTweenFinished()
    {
        if (m_effectPlaying <= 0)
        {
            return;
        }
        m_effectPlaying--;
        if (m_effectPlaying == 0)
        {
            EffectOver();
        }
    }

    /// <summary>
    /// Called by UIWindowManager each frame: an effect whose tweens have all stopped is over, also
    /// when a tween's callback was not run (NGUI runs none for a tween finishing inside another
    /// tween's callback).
    /// </summary>
    public void CheckEffect()
    {
        if (m_effectPlaying <= 0 || m_effects == null)
        {
            return;
        }
        for (int i = 0; i < m_effects.Length; i++)
        {
            if (m_effects[i] != null && m_effects[i].enabled)
            {
                return;
            }
        }
        EffectOver();
    }

    private void EffectOver()
    {
        if (uiWindowState == UIWindowStateEnum.PlayingShowEffect)
        {
            ShowEffectOver();
        }
        else if (uiWindowState == UIWindowStateEnum.PlayingHideEffect)
        {
            HideEffectOver();
        }
    }

    private void ShowEffectOver()
    {
        m_effectPlaying = 0;
        uiWindowState = UIWindowStateEnum.Show;
        OnShowEffectPlayOver();
        RunCallback(ref m_showCallback);
    }

    private void HideEffectOver()
    {
        m_effectPlaying = 0;
        uiWindowState = UIWindowStateEnum.Hide;
        mUIObject.SetActive(false);
        OnHideEffectPlayOver();
        RunCallback(ref m_hideCallback);
    }

    private static void RunCallback(ref Action callback)
    {
        Action cb = callback;
        callback = null;
        if (cb != null)
        {
            cb();
        }
    }
    #endregion
}
