using System;
using UnityEngine;

/// <summary>
/// A wait sign with a text over everything, while a payment or an upload runs. It ends with
/// EndWait, or by itself after the time-out (then the time-out callback runs). A cancel button
/// appears after SetCancelDisplayTime's seconds (never unless set for this wait) and ends the wait
/// with the cancel callback.
/// </summary>
public class UIWait : UIWindow
{
    private UILabel m_text;
    private Transform m_cancelBtn;
    private float m_startTime;
    private float m_timeOut;
    private float m_cancelDisplayTime = -1;
    private Action m_timeOutCallback;
    private Action m_cancelCallback;

    public override void OnCreate()
    {
        base.OnCreate();
        m_text = GetChildComponent<UILabel>("WaitText");
        m_cancelBtn = AddChildComponentMouseClick("CancelBtn", OnCancel);
    }

    public void StartWait(float timeOut, string text, Action timeOutCallback = null, Action cancelCallback = null)
    {
        m_startTime = Timer.GetSysTimeSinceStartUp();
        m_timeOut = timeOut;
        m_timeOutCallback = timeOutCallback;
        m_cancelCallback = cancelCallback;
        m_cancelDisplayTime = -1;
        m_text.text = text;
        m_cancelBtn.gameObject.SetActive(false);
        ShowWindow();
    }

    public void SetCancelDisplayTime(float seconds)
    {
        m_cancelDisplayTime = seconds;
    }

    public void EndWait()
    {
        m_timeOutCallback = null;
        m_cancelCallback = null;
        HideWindow(true);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        float waited = Timer.GetSysTimeSinceStartUp() - m_startTime;
        if (m_cancelDisplayTime >= 0 && waited >= m_cancelDisplayTime && !m_cancelBtn.gameObject.activeSelf)
        {
            m_cancelBtn.gameObject.SetActive(true);
        }
        if (waited >= m_timeOut)
        {
            End(m_timeOutCallback);
        }
    }

    private void OnCancel()
    {
        End(m_cancelCallback);
    }

    private void End(Action callback)
    {
        EndWait();
        if (callback != null)
        {
            callback();
        }
    }
}
