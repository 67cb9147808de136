/*
 * Handles the login screen: two logos that swap after a timer, a guest login button and a social
 * login button whose visibility follows network and login state. OnShow builds the timer, and
 * OnUpdate ticks it each frame, so OnShow has to run before the first update. The guest button
 * locks itself, shows the shared UILoading overlay and inside its callback hides this window,
 * enters the map and finally destroys this window once the overlay is gone. EnterGame is static so
 * other screens can also start the map flow, and it starts the "NewPlayer" story for a first-stage
 * player who still has the default name.
 */
using UnityEngine;

public class UILogin : UIWindow
{
	PrivateTimer m_timer = null;
	Transform m_logo;
	Transform m_logo2;
	UIButton m_socialLoginBtn;
	bool m_lock;
	bool show_flag;

    public override void OnCreate()
    {
        base.OnCreate();
		m_logo = this.GetChildComponent<Transform>("BG/logo");
		m_logo2 = this.GetChildComponent<Transform>("BG/logo2");
		m_socialLoginBtn = this.GetChildComponent<UIButton>("FacebookBtn");
		AddChildComponentMouseClick("LoginBtn", OnLoginBtn);
		AddChildComponentMouseClick("FacebookBtn", OnFacebookLoginBtn);
        GetChildComponent<Transform>("TestMode").gameObject.SetActive(GameEnviroment.Instance.OpenDevModeOnMobile);
		float scale = CastleApplication.Singleton.Width / 1136f;
		// Unlike UILoadingGame, this scale is applied in both directions, so a width below 1136
		// shrinks the window.
		mUIObject.transform.localScale = new Vector3 (scale, scale, 1f);
		Debug.Log ("MyLog: UILogin");
    }

    public override void OnBackKey()
    {
		/// do nothing
    }

    public override void OnShow()
    {
        base.OnShow();
        // Clearing the lock here lets the button work again if the window is shown a second time.
        m_lock = false;
        HudManager.Instance.HideAllItem();
        m_logo.gameObject.SetActive(true);
        m_logo2.gameObject.SetActive(false);
        // The callback swaps logo for logo2; the timer only advances through OnUpdate's
        // m_timer.Update calls.
        m_timer = new PrivateTimer(2, () =>
        {
            m_logo.gameObject.SetActive(false);
            m_logo2.gameObject.SetActive(true);
        });

        GlobalVars.InitFinished = true;

        if(SocialLoginManager.Instance != null)
        {
            RefreshLoginUI(SocialLoginManager.Instance.CurrentLoginState);
        }
		// This checks Instance for null as well, so SocialLoginManager may be absent
		// here.
		if (SocialLoginManager.Instance != null && SocialLoginManager.Instance.HasLogined ()) {
			
			m_socialLoginBtn.gameObject.SetActive (false);

		}
		// show_flag is never assigned in this class, so it stays false and this always hides the
		// social button, overriding RefreshLoginUI.
		if (!show_flag)
		{
			m_socialLoginBtn.gameObject.SetActive (false);
		}
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        m_timer.Update();
    }

	public void RefreshLoginUI(SocialLoginState state = SocialLoginState.UnLogin)
    {
        RefreshSocialLoginBtn(m_socialLoginBtn, state);
    }

    public static void RefreshSocialLoginBtn(UIButton socialLoginBtn, SocialLoginState state)
    {
		// The checks are ordered: no network wins over every state, and the button is shown and
		// enabled only when every check fails. The branches other than the "Logining" one leave
		// the enabled flag as it was.
		if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            socialLoginBtn.gameObject.SetActive(false);
        }
        else if (state == SocialLoginState.Success)
        {
            socialLoginBtn.gameObject.SetActive(false);
		} else if (DB.HasKey ("FBID")) {
			
			socialLoginBtn.gameObject.SetActive (false);

		}
        else if (state == SocialLoginState.LoginingToKii || state == SocialLoginState.LoginingToSDK)
        {
            socialLoginBtn.gameObject.SetActive(false);
            socialLoginBtn.enabled = false;
        }
        else
        {
            socialLoginBtn.gameObject.SetActive(true);
            socialLoginBtn.enabled = true;
        }
    }

    void OnLoginBtn()
    {
        // The lock stops repeated taps from queueing several loading callbacks; it is only cleared
        // in OnShow.
        if(m_lock)
        {
            return;
        }

        m_lock = true;

        UILoading.ShowLoading(()=>
        {
            HideWindow();
            m_timer.NotifyDestroy();
            EnterGame();
            // The overlay is hidden 0.3 seconds after entering the game. This window is destroyed
            // only from the hide callback, after the overlay is gone.
            Timer.AddDelayFunc(0.3f, ()=>
            {
                UILoading.HideLoading(()=>
                {
                    UIWindowManager.Singleton.DestroyWindow(this);
                });
            });
        });
        Util.PlaySound("Button");
    }

    void OnFacebookLoginBtn()
    {
        SocialLoginManager.Instance.Login();
    }

    public static void EnterGame()
    {
        FlyEffectManager.CheckInit();
        CastleApplication.Singleton.EnterLoading();
        GlobalVars.CurAppFlow = TAppFlow.Map;
        MapGlobal.Load("Map");
        // A player who has only the first stage available but no longer has the default name
        // returns here with neither branch run, so the map items are not shown.
        if (LocalUser.Current.StageAvailableCount == 1)
        {
            if (!LocalUser.Current.IsDefaultName ())
                return;
            MapGlobal.lastMapZoom = 0.9f;
            HudManager.Instance.HideAllItem();
			// The tutorial step, menu refresh and story start are delayed 0.5 seconds after the
			// map load begins.
			Timer.AddDelayFunc(0.5f, () => {
                GlobalVars.InvokeStarterStep(StarterStep.ClickPlayBtn);
                HudManager.Instance.RefreshMenu();
                StoryManager.Singleton.StartStory("NewPlayer");
            });
        }
        else
        {
            HudManager.Instance.ShowMapItems();
        }
    }
}
