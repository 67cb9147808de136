/*
 * A loading overlay driven through the single UILoading instance kept by the window manager.
 * ShowLoading and ShowLoadingWaitServer set GlobalVars.IsLoading, show the window, optionally arm
 * a timeout deadline and choose whether the tip shows. ShowLoadingWaitServer also stores a
 * condition that OnUpdate polls every frame. Suc hides the overlay; Failed hides it and runs the
 * timeout callback. When the deadline passes, OnUpdate closes the popup, hides, shows a timeout
 * message and runs the callback. HideLoading clears IsLoading only after the hide effect finishes,
 * and it disarms the timeout.
 */
using System;
using UnityEngine;

public class UILoading : UIWindow
{
    public enum LoadingResult
    {
        Waiting,
        Suc,
        Failed
    }

	/// <summary>
	/// An absolute deadline on the Timer.GetSysTimeSinceStartUp clock. Values of 0.1 or less count
	/// as off.
	/// </summary>
	public float m_timeOutTime;

    public System.Action m_timeOutCallBack;

    public Transform m_helpLoading;

    /// <summary>
    /// Polled every frame while the window is shown. Setting it to null stops the polling.
    /// </summary>
    public Func<LoadingResult> m_loadingCondition;

    public static void ShowLoading(System.Action finishEffectFunc = null, float timeOutTime = 0, System.Action callback = null)
    {
        GlobalVars.IsLoading = true;
        
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(finishEffectFunc);

        // Durations of 0.1 or less leave the timeout off. A call at time 50 with 10 sets the
        // deadline to 60. When RankManager's cached data is unavailable, a random challenge tip is
        // shown; otherwise the tip is hidden.
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = callback;
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
            // With no timeout, the tip is shown only when GameLogic.Singleton is null.
            if (GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }

    }


    public void HideTips()
    {
        m_helpLoading.gameObject.SetActive(false);
    }

    public void ShowTips()
    {
        m_helpLoading.gameObject.SetActive(true);
    }

    /// <summary>
    /// Works like ShowLoading but also stores the condition. timeOutFunc runs both on timeout and
    /// on a Failed result.
    /// </summary>
    public static void ShowLoadingWaitServer(Func<LoadingResult> condition, float timeOutTime, System.Action loadingFunc, System.Action timeOutFunc)
    {
        GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(loadingFunc);
        
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_loadingCondition = condition;
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
            if (GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
    }

    public static void HideLoading(System.Action finishEffectFunc = null)
    {
        // IsLoading becomes false only in the hide-completion callback, so it stays true during
        // the hide effect.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().HideWindow(() =>
        {
            GlobalVars.IsLoading = false;

            if (finishEffectFunc != null)
            {
                finishEffectFunc();
            }
        });
        
        // Disarmed at once so OnUpdate cannot fire the timeout while the window is hiding.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
        // The native ad is hidden only when more than 40 stages are available.
        if (LocalUser.Current.StageAvailableCount > 40)
        {
            GlobalVars.Ads.HideNativeAD();
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_helpLoading = GetChildComponent<Transform>("TipText");

        // In landscape the scale is width/1136 and only ever enlarges: width 2272 gives 2, while
        // 960 is left at 1. In portrait, height/1136 is always applied, so a height of 960 shrinks
        // the overlay to about 0.85.
        if (BaseApplication.BaseSingleton.Width > BaseApplication.BaseSingleton.Height)
        {
            float scale = BaseApplication.BaseSingleton.Width / 1136.0f;
            if (scale > 1)
            {
                mUIObject.transform.localScale = new Vector3(scale, scale, 1);
            }
        }
        else
        {
            float scale = BaseApplication.BaseSingleton.Height / 1136.0f;
            mUIObject.transform.localScale = new Vector3(scale, scale, 1);
        }
    }

    public void RandSingleTip()
    {
    }

    public void RandChallengeTip()
    {
        UILabel m_challengeText = GetChildComponent<UILabel>("TipText");
        if (m_challengeText != null)
        {
            // Random.Range with ints excludes its maximum, so the keys run from LoadingTip1 to
            // LoadingTip11.
            m_challengeText.text = Localization.Get("TipsTxt") + Localization.Get("LoadingTip" + UnityEngine.Random.Range(1, 12));
            m_challengeText.gameObject.SetActive(true);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (uiWindowState == UIWindowStateEnum.Show && m_loadingCondition != null)
        {
            LoadingResult result = m_loadingCondition();
            if (result == LoadingResult.Suc)
            {
                HideLoading();
                // The condition is cleared so it is not polled again. HideLoading has already set
                // the deadline to 0, so the timeout check below is skipped.
                m_loadingCondition = null;
            }
            else if (result == LoadingResult.Failed)
            {
                HideLoading();
                m_loadingCondition = null;
                if (m_timeOutCallBack != null)
                {
                    m_timeOutCallBack();
                    m_timeOutCallBack = null;
                }
            }
        }

        if (m_timeOutTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_timeOutTime)
        {
            // The current popup is closed through LoginState before the timeout message box
            // appears.
            LoginState.Instance.ClosePopUpWindow(true, true);
            HideLoading();
            UIMessageBox.Show(Localization.Get("ServerTimeOut"), true);
            m_timeOutTime = 0;
            m_loadingCondition = null;
            if (m_timeOutCallBack != null)
            {
                m_timeOutCallBack();
                m_timeOutCallBack = null;
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
