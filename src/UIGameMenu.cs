/*
 * Runs the in-game pause menu on the right edge. The pause button toggles it: opening pauses the
 * game, blurs the play area and plays GameMenuAnim forward, and closing resumes the game and plays
 * the clip backward. m_open tracks the state, and the close button, back key and exit button all
 * go through that toggle or _CloseMenu. The music and sound buttons flip the global settings, save
 * them as 0/1 ints and swap the button sprites.
 */
using UnityEngine;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

public class UIGameMenu : UIWindow
{
    UIButton m_musicBtn;
    UIButton m_soundBtn;
    UIButton m_closeBtn;
    Animation m_openAnim;
    /// <summary>
    /// True while the menu is open; flipped at the end of OnPauseBtn only when no early return was
    /// taken.
    /// </summary>
    bool m_open;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Right;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_openAnim = GetChildComponent<Animation>("OpenAnim");
        m_musicBtn = GetChildComponent<UIButton>("MusicBtn");
        m_soundBtn = GetChildComponent<UIButton>("SoundBtn");
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        AddChildComponentMouseClick("PauseBtn", OnPauseBtn);
        AddChildComponentMouseClick("CloseBtn", OnCloseBtn);
        AddChildComponentMouseClick("MusicBtn", OnMusicBtn);
        AddChildComponentMouseClick("SoundBtn", OnSoundBtn);
        AddChildComponentMouseClick("ExitBtn", OnExitBtn);
    }
    public override void OnShow()
    {
        base.OnShow();
        // Rewinds and stops the clip so the menu starts closed each time the window is shown.
        m_openAnim["GameMenuAnim"].time = 0;
        m_openAnim.Sample();
        m_openAnim.Stop();
        m_open = false;
        RefreshButtons();
        m_closeBtn.gameObject.SetActive(false);
    }
    private void RefreshButtons()
    {
        if (GlobalVars.UseMusic)
        {
            m_musicBtn.normalSprite = "MusicOn";
        }
        else
        {
            m_musicBtn.normalSprite = "MusicOff";
        }
        if (GlobalVars.UseSFX)
        {
            m_soundBtn.normalSprite = "SoundOn";
        }
        else
        {
            m_soundBtn.normalSprite = "SoundOff";
        }
    }
    void OnPauseBtn()
    {
		// Does nothing while another popup is up.
		if(GameState.Instance.GetPopUpWindow() != null)
		{
			return;
		}
        Util.PlaySound("Button");
        // Outside challenge mode, while a stage FTUE for this stage or later is pending, pausing
        // is allowed only in normal mode and only when the current FTUE is not a game (board) one.
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge &&
		    FtueManager.Instance != null && FtueManager.Instance.HasFtue() &&
            LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum)
        {
            if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal)
            {
                return;
            }
            if (FtueManager.Instance.CurrentFtue.ftueType == FtueType.Game)
            {
                return;
            }
        }
        if (!m_open)
        {
            // Requests an interstitial ad only when the HUD media flag is not Nothing.
            if (SingletonClass<HudManager>.Instance.mediaFlag != AdTree.MediaFlag.Nothing)
            {
                SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 50);
            }

            GameLogic.Singleton.PauseGame();
            AnimationState anim = m_openAnim["GameMenuAnim"];
            anim.speed = 1.0f;
            anim.time = 0;
            m_openAnim.Play();
            CameraEffectManager.Singleton.BlurGameArea(true, false, true);
            m_closeBtn.gameObject.SetActive(true);

            // When the pause ad callback runs, analytics get the stage number padded to three
            // digits, e.g. stage 7 gives Ads:ShowInsertAd:pause:007.
            UIStageWin.ShowAds("pause", () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("Ads:ShowInsertAd:pause:{0:D3}", GlobalVars.CurStageNum));
                }
            });
        }
        else
        {
            GameLogic.Singleton.ResumeGame();
            _CloseMenu();
        }
        m_open = !m_open;
    }
    public override void OnBackKey()
    {
       
        // Back closes an open menu and resumes play; with the menu closed it asks whether to quit.
        if (m_open)
        {
            GameLogic.Singleton.ResumeGame();
            _CloseMenu();
            m_open = false;
        }
        else
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
        }
    }

    /// <summary>
    /// Only plays the closing visuals; it neither resumes the game nor changes m_open.
    /// </summary>
    public void CloseMenu()
    {
        if (m_open)
             _CloseMenu();
        
    }
    private void _CloseMenu() {
        AnimationState anim = m_openAnim["GameMenuAnim"];
        // Playing at speed -1 from the clip's end runs the opening animation backward.
        anim.speed = -1.0f;
        anim.time = anim.length;
        m_openAnim.Play();
        CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        m_closeBtn.gameObject.SetActive(false);
    }


    
    void OnCloseBtn()
    {
        Util.PlaySound("Button");
        if (m_open)
        {
            // Closing goes through the toggle so the game resumes and m_open flips.
            OnPauseBtn();
        }
    }
    void OnMusicBtn()
    {
        Util.PlaySound("Button");
        GlobalVars.UseMusic = !GlobalVars.UseMusic;
        if (GlobalVars.UseMusic)
        {
            GameUtil.PlayMusic();
        }
        else
        {
            AudioController.StopMusic();
        }

        // Saved as 1 or 0 under the key Music.
        DB.SetInt("Music", GlobalVars.UseMusic ? 1 : 0);
        RefreshButtons();
    }
    void OnSoundBtn()
    {
        Util.PlaySound("Button");
        GlobalVars.UseSFX = !GlobalVars.UseSFX;
        // Turning SFX off disables the audio controller.
        AudioController.Instance.DisableAudio = !GlobalVars.UseSFX;
        RefreshButtons();
        DB.SetInt("SFX", GlobalVars.UseSFX ? 1 : 0);
    }
    void OnExitBtn()
    {
        if (!CheckCanExit())
        {
            return;
        }
        // OnPauseBtn toggles the menu before the quit popup opens, so the menu state flips here.
        OnPauseBtn();
        Debug.Log("MyLog: UIGameMenu_OnExitBtn");
		GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
        
    }
    /// <summary>
    /// Exit is allowed only during the playing flow and on stages with a nonzero step limit.
    /// </summary>
    bool CheckCanExit()
    {
        TGameFlow flow = GameLogic.Singleton.GetGameFlow();
        int step = GameLogic.Singleton.PlayingStageData.StepLimit;
        return flow == TGameFlow.EGameState_Playing
            && step != 0;
    }
}
