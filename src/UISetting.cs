/*
 * Settings pop-up with switches for shader effects, music, sound and push notifications, plus
 * name, language, rating and social-login actions. Each switch handler flips the live setting,
 * swaps the button sprite and, except for push, saves a 0/1 value in DB. OnShow repaints every
 * switch from the current state, so the sprites match even if a setting changed elsewhere. OnShow
 * also decides whether the social-login button is visible and shifts the change-name button to
 * fit.
 */
using System;
using UnityEngine;

public class UISetting : UIWindow {

    UIButton m_openEffect;
    UIButton m_musicBtn;
    UIButton m_soundBtn;
    UIButton m_pushBtn;
    UIButton m_changeNameBtn;
    UIButton m_socialLoginBtn;
    UILabel m_numberId;
    UILabel m_version;
    bool show_flag;
    public override void OnCreate()
    {
        base.OnCreate();
        
        m_openEffect = GetChildComponent<UIButton>("Body/AdvanceEffect/AdvanceEffectBtn");
        m_musicBtn = GetChildComponent<UIButton>("Body/Music/MusicBtn");
        m_soundBtn = GetChildComponent<UIButton>("Body/Sound/SoundBtn");

        m_socialLoginBtn = GetChildComponent<UIButton>("FacebookBtn");
        m_pushBtn = GetChildComponent<UIButton>("Body/Push/PushBtn");
        m_numberId = GetChildComponent<UILabel>("NumberId");
        m_version = GetChildComponent<UILabel>("Version");
        m_changeNameBtn = AddButtonClick("ChangeNameBtn", OnChangeNameBtn);
        AddChildComponentMouseClick("FacebookBtn", OnFacebookLoginBtn);
        AddChildComponentMouseClick("LanguageBtn", OnLanguageBtn);
        AddChildComponentMouseClick("RateBtn", OnRateBtn);
        AddChildComponentMouseClick("CloseBtn",
            () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            );
		UIToolkits.AddChildComponentMouseClick(m_openEffect.gameObject, () => { 
			Util.PlaySound("Button");
			// The flag is read before it is flipped, and the MoreEffect key stores the new value
			// that OnShow reloads.
			if(GameEnviroment.Instance.UseShaderEffects)
			{
				m_openEffect.normalSprite = "SwitchOff";
				GameEnviroment.Instance.UseShaderEffects = false;
				DB.SetInt("MoreEffect", 0);	
			}
			else
			{
				m_openEffect.normalSprite = "SwitchOn";
				GameEnviroment.Instance.UseShaderEffects = true;
				DB.SetInt("MoreEffect", 1);			
			}
		} );


        UIToolkits.AddChildComponentMouseClick(m_musicBtn.gameObject, () =>
            {
                Util.PlaySound("Button");
                if (GlobalVars.UseMusic)
                {
                    m_musicBtn.normalSprite = "SwitchOff";
                    GlobalVars.UseMusic = false;
                    DB.SetInt("Music", 0);
                }
                else
                {
                    m_musicBtn.normalSprite = "SwitchOn";
                    GlobalVars.UseMusic = true;
                    DB.SetInt("Music", 1);
                }
				// Once the flag changes, music is enabled or disabled. When it is turned on, map
				// music plays outside the normal, challenge and riddle flows, and
				// GameUtil.PlayMusic is used inside them.
				AudioController.EnableMusic(GlobalVars.UseMusic);
				if(GlobalVars.UseMusic)
				{
					if(GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal 
					   && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge 
					   && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
					{
						AudioController.PlayMusic("MapMusic");
					}
					else
					{
						GameUtil.PlayMusic();
					}
				}
            });

        UIToolkits.AddChildComponentMouseClick(m_soundBtn.gameObject, () =>
        {
            Util.PlaySound("Button");
            if (GlobalVars.UseSFX)
            {
                m_soundBtn.normalSprite = "SwitchOff";
                GlobalVars.UseSFX = false;
                DB.SetInt("SFX", 0);
            }
            else
            {
                m_soundBtn.normalSprite = "SwitchOn";
                GlobalVars.UseSFX = true;
                DB.SetInt("SFX", 1);
            }
            // DisableAudio is the inverse of UseSFX, so turning sound on clears it.
            AudioController.Instance.DisableAudio = !GlobalVars.UseSFX;
        });

        UIToolkits.AddChildComponentMouseClick(m_pushBtn.gameObject, () =>
            {
                Util.PlaySound("Button");
                // Push state is read from CastleNotification rather than a local flag; turning it
                // on also stores 1 in HasAskedFullHeartNotification.
                if (SingletonClass<CastleNotification>.Singleton.IsNotificationOpen())
                {
                    m_pushBtn.normalSprite = "SwitchOff";
                    SingletonClass<CastleNotification>.Singleton.CloseNotification();
                }
                else
                {
                    m_pushBtn.normalSprite = "SwitchOn";
                    SingletonClass<CastleNotification>.Singleton.OpenNotification();
                    DB.SetInt("HasAskedFullHeartNotification", 1);
                }
            }
            );
    }

    public override void OnShow()
    {
        base.OnShow();
        if (SingletonClass<HudManager>.Instance.mediaFlag != 0)
        {
            SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 50);
        }
        m_openEffect.gameObject.SetActive(true);
        // The effects state is reloaded from DB on each show, and any value above zero enables
        // shader effects.
        GameEnviroment.Instance.UseShaderEffects = (DB.GetInt("MoreEffect") > 0);
        if (!GameEnviroment.Instance.UseShaderEffects)
            m_openEffect.normalSprite = "SwitchOff";
        else
            m_openEffect.normalSprite = "SwitchOn";

        if (GlobalVars.UseMusic)
            m_musicBtn.normalSprite = "SwitchOn";
        else
            m_musicBtn.normalSprite = "SwitchOff";

        if (GlobalVars.UseSFX)
            m_soundBtn.normalSprite = "SwitchOn";
        else
            m_soundBtn.normalSprite = "SwitchOff";

        if (SingletonClass<CastleNotification>.Singleton.IsNotificationOpen())
            m_pushBtn.normalSprite = "SwitchOn";
        else
            m_pushBtn.normalSprite = "SwitchOff";

        m_version.text = "";

        MapGlobal.Blur(true);

        Debug.Log("MyLog: UISetting_OnShow set m_socialLoginBtn false");
        // The login button starts hidden and is refreshed only when show_flag is set; a user who
        // has logged in keeps it hidden.
        m_socialLoginBtn.gameObject.SetActive(false);
        if (SocialLoginManager.Instance != null && show_flag)
        {
            Debug.Log("MyLog: UISetting_OnShow enable m_socialLoginBtn");                

            UILogin.RefreshSocialLoginBtn(m_socialLoginBtn, SocialLoginManager.Instance.CurrentLoginState);
        }
        // Like the check above, this call guards against a null SocialLoginManager.Instance.
        if(SocialLoginManager.Instance != null && SocialLoginManager.Instance.HasLogined())
        {
            Debug.Log("MyLog: UISetting_OnShow HasLogined");
            m_socialLoginBtn.gameObject.SetActive(false);
        }

        // With the login button visible, the change-name button moves to x = -100 to make room;
        // otherwise it sits at x = 0, and its y is kept in both cases.
        if (m_socialLoginBtn.gameObject.activeSelf)
        {
            m_changeNameBtn.transform.localPosition = new Vector3(-100, m_changeNameBtn.transform.localPosition.y);
        }
        else
        {
            m_changeNameBtn.transform.localPosition = new Vector3(0, m_changeNameBtn.transform.localPosition.y);
        }

        m_numberId.text = string.Empty;
        // The ID label is filled only after a successful cloud login and stays empty otherwise.
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
        {
            m_numberId.text = "ID:" + CloudLoginManager.Instance.CurrentUser.NumberId;            
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 20);
        MapGlobal.Blur(false);
    }

    void OnChangeNameBtn()
    {
        UIChangeName.Pop(true);
    }

    void OnFacebookLoginBtn()
    {
        // The same button logs out when the user has already logged in and starts a login
        // otherwise.
        if (SocialLoginManager.Instance.HasLogined())
        {
            SocialLoginManager.Instance.LogOut();
        }
        else
        {
            SocialLoginManager.Instance.Login(null, null);
        }
    }

    void OnLanguageBtn()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChangeLanguage>());
    }

    void OnRateBtn()
    {
        // Opening the rating page also counts a rate event with AdjustManager and, when analytics
        // is enabled, sends a design event.
        Application.OpenURL(GameEnviroment.Instance.RateUrl);
        SingletonClass<AdjustManager>.Singleton.AddCount("rate");
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Comment:UISetting");
        }
    }

}
