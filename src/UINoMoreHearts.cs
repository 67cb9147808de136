/*
 * Pop-up shown when the player is short of hearts, offering a full refill for coins or one heart
 * per rewarded video. OnShow first resets the daily video counter if a new day has started. It
 * then picks the video board or the plain board from ad availability and that counter. OnUpdate
 * keeps the countdown to the next heart current every frame. Coin purchases go through
 * OnFullHeartBtn, and a finished video reaches OnVideoFinish through RewardForVideo via the
 * callback set in OnADBtn. The static gotoGame flag decides whether filled hearts swap in the
 * heart-full board or close the window.
 */
using UnityEngine;
using System;
using Facebook.Unity;

public class UINoMoreHearts : UIWindow {
    Transform m_noMoreHeartBoard;
    Transform mm_noMoreHeartBoardAD;
    Transform m_heartFullBoard;
    UILabel m_heartTime;
    UILabel m_heartTimeAD;
    UILabel m_coinNum;
    UIButton m_adBtn;
	/// <summary>
	/// Localized prefix for both countdown labels; OnShow loads it and Refresh prepends it.
	/// </summary>
	string hint;
	/// <summary>
	/// Read once hearts become full: true keeps the window open on the heart-full board, false
	/// closes it.
	/// </summary>
	public static bool gotoGame = false;
	
    public override void OnCreate()
    {
        base.OnCreate();

        m_noMoreHeartBoard = GetChildComponent<Transform>("NoMoreHeartBoard");
        mm_noMoreHeartBoardAD = GetChildComponent<Transform>("NoMoreHeartBoardAD");
        m_heartFullBoard = GetChildComponent<Transform>("HeartFullBoard");
        m_heartTime = GetChildComponent<UILabel>("HeartTime");
        m_heartTimeAD = GetChildComponent<UILabel>("HeartTimeAD");
        m_coinNum = GetChildComponent<UILabel>("CoinNum");
        
        AddChildComponentMouseClick("FullHeartBtn", OnFullHeartBtn);
        // The refill buttons on the plain board and the video board run the same coin purchase.
        AddChildComponentMouseClick("FullHeartBtnAD", OnFullHeartBtn);        
        m_adBtn = AddButtonClick("ADBtn", OnADBtn);
        AddChildComponentMouseClick("PlayBtn", OnPlayBtn);
       AddChildComponentMouseClick("CloseBtn", () =>
            {
                    CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            );
        AddChildComponentMouseClick("CloseBtnAD", () =>
        {
            CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
        }
        );

    }

    public override void OnShow()
    {
        base.OnShow();
        SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 20);
        CameraEffectManager.Singleton.BlurGameArea(true, false, true);
        MapGlobal.Blur(true);
        m_coinNum.text = CapsConfig.GameItems[(int)PurchasedItem.Item_Hearts].Price.ToString();
        // This must run before the counter check below, so that a new day's reset is already
        // visible to it.
        RecoveryRewardTime();
        if (GlobalVars.Ads.CanPlayVideo(string.Empty))
        {
            // The video board appears only while ads can play and today's count is below
            // CustomConfig.VideoRewardMaxTimes; at the cap the plain board is shown with its
            // NoVideoRewardTimes notice.
            if (DB.GetInt("TodayVideoRewardTimes") < CustomConfig.VideoRewardMaxTimes)
            {
                m_noMoreHeartBoard.gameObject.SetActive(false);
                mm_noMoreHeartBoardAD.gameObject.SetActive(true);
            }
            else
            {
                m_noMoreHeartBoard.gameObject.SetActive(true);
                m_noMoreHeartBoard.Find("NoVideoRewardTimes").gameObject.SetActive(true);
                mm_noMoreHeartBoardAD.gameObject.SetActive(false);
            }
        }
        else
        {
            m_noMoreHeartBoard.gameObject.SetActive(true);
            m_noMoreHeartBoard.Find("NoVideoRewardTimes").gameObject.SetActive(false);
            mm_noMoreHeartBoardAD.gameObject.SetActive(false);
        }
        // The heart-full board is shown only later, after hearts are filled while gotoGame is set.
        m_heartFullBoard.gameObject.SetActive(false);

		hint = Localization.Get("UINoMoreHeartsHint2");

        if (GlobalVars.Ads.CanPlayVideo(string.Empty))
        {
            m_adBtn.isEnabled = true;
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:NoMoreHeart:Show");
            }
        }
        else
        {
            m_adBtn.isEnabled = false;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 20);
        MapGlobal.Blur(false);
        CameraEffectManager.Singleton.BlurGameArea(false, false, false);

        // The close event is logged only when the ad button was offered.
        if (GameEnviroment.Instance.EnableGA && m_adBtn.isEnabled)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:NoMoreHeart:Close");            
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        Refresh();
    }

    void Refresh()
    {
      // The countdown shows only while hearts are below the maximum; the activeSelf checks avoid
      // calling SetActive on every frame.
      if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
      {
          if (!m_heartTime.gameObject.activeSelf)
          {
              m_heartTime.gameObject.SetActive(true);
          }
          int interval = CapsConfig.Instance.GetHeartInterval;
          // Time left is the last heart time plus the interval, minus now. For example, an
          // interval of 1800 s with the last heart 600 s ago leaves 1200 s, which is written to
          // both the plain and the video label.
          TimeSpan offset = HeartManager.GetHeartTime.AddSeconds(interval) - GlobalVars.TimeUtcNow;
		  m_heartTime.text = hint + " " + Util.GetTimeStrMS((int)offset.TotalSeconds);
		  m_heartTimeAD.text = hint + " " + Util.GetTimeStrMS((int)offset.TotalSeconds);
        }
        else if (m_heartTime.gameObject.activeSelf)
        {
            m_heartTime.gameObject.SetActive(false);
        }
    }

    void OnFullHeartBtn()
    {
        int coinsNum = CapsConfig.GameItems[(int)PurchasedItem.Item_Hearts].Price;
        // ConsumeCoins decides whether the price is affordable; if it fails, the store opens
        // instead and no hearts are added.
        if (PaymentManager.GetInstance().ConsumeCoins(coinsNum))
        {
            HeartManager.AddHeart(HeartManager.MaxHeartCount);            

            // After the hearts are added, the notification, the heart display and the menu are
            // refreshed so the HUD matches the new count.
            SingletonClass<CastleNotification>.Singleton.RefreshNotification();

            SingletonClass<HudManager>.Instance.RefreshHeart(false);
            SingletonClass<HudManager>.Instance.RefreshMenu();
            if (gotoGame)
            {
                m_noMoreHeartBoard.gameObject.SetActive(false);
                mm_noMoreHeartBoardAD.gameObject.SetActive(false);
                m_heartFullBoard.gameObject.SetActive(true);
                Util.PlaySound("Button");
            }
            else
            {
                CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            }

            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", coinsNum, "UseItem", "Item_Hearts");
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", (HeartManager.MaxHeartCount - HeartManager.HeartCount), "UseItem", "Add5Heart");
            }
        }
        else
        {
            UIStore.Show("UINoMoreHeart");
        }
    }

    void OnPlayBtn()
    {
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    void OnADBtn()
    {
        Debug.Log("MyLog: UINoMoreHearts_OnADBtn");
        if (GameEnviroment.Instance.EnableGA)
        {            
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:NoMoreHeart:Click");            
        }

		if (HeartManager.HeartCount == HeartManager.MaxHeartCount)
		{
			CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
		}
        
        if (GlobalVars.Ads.CanPlayVideo(string.Empty))
        {
            Util.PauseMusic();            
            // The reward is bound before the video is requested, and only a callback with isfinish
            // true grants the heart.
            FacebookGameObject.instance.SetRewardForVideo("UINoMoreHearts", (isfinish) => {
                if (isfinish) this.RewardForVideo();
            });            
            SingletonClass<HudManager>.Instance.ShowRewardMediaVideo(this.GetType().Name);
        }
        else
        {
            CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
        }
    }

    /// <summary>
    /// Grants one heart per finished video and adds it to today's count in DB. If that fills the
    /// hearts, the HUD is refreshed and the window acts as after a coin refill. Otherwise it closes
    /// once the daily cap is reached; with a cap of 5, the fifth video closes it.
    /// </summary>
    void OnVideoFinish()
    {
        Util.ResumeMusic();

        HeartManager.AddHeart(1);
        int time = DB.GetInt("TodayVideoRewardTimes");
        time += 1;
        DB.SetInt("TodayVideoRewardTimes", time);

        if (HeartManager.HeartCount == HeartManager.MaxHeartCount)
        {
            SingletonClass<CastleNotification>.Singleton.RefreshNotification();
            SingletonClass<HudManager>.Instance.RefreshHeart(false);
            SingletonClass<HudManager>.Instance.RefreshMenu();
            if (gotoGame)
            {
                m_noMoreHeartBoard.gameObject.SetActive(false);
                mm_noMoreHeartBoardAD.gameObject.SetActive(false);
                m_heartFullBoard.gameObject.SetActive(true);
                Util.PlaySound("Button");
            }
            else
            {
                CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            }
        }
        else
        {
            if (time >= CustomConfig.VideoRewardMaxTimes)
            {
                CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            }
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:ShowVideo:NoMoreHeart");
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", 1f, "Ads", "Ads");
        }
    }

    /// <summary>
    /// Resets the daily video count when the calendar date of Util.Now differs from the stored last
    /// reset. With no saved time the minimum DateTime is compared, so the first call resets. The
    /// time is written and parsed with the invariant culture so that it reads back in the same
    /// format.
    /// </summary>
    void RecoveryRewardTime()
    {
        string lastTime = DB.GetString("LastRecoveryVideoRewardTime");
        DateTime prevTime;

        if (lastTime != string.Empty)
        {
            prevTime = DateTime.Parse(lastTime, System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            prevTime = DateTime.MinValue;
        }

        DateTime now = Util.Now();

        if (now.Date != prevTime.Date)
        {
            DB.SetInt("TodayVideoRewardTimes", 0);
            DB.SetString("LastRecoveryVideoRewardTime", Util.Now().ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

	/// <summary>
	/// Public entry point called by the video callback registered in OnADBtn.
	/// </summary>
	public void RewardForVideo()
	{
		this.OnVideoFinish();
	}
}
