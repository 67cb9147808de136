/*
 * Runs the stage-clear window. The static Show works out the gold reward, stores it in both gold
 * fields and pops the window up. OnShow then resets the display, sends analytics and chooses
 * between a rating prompt, a go-to-store confirm box and an interstitial ad. A finished rewarded
 * video doubles the target gold, and OnUpdate counts the label up toward it one per frame. Closing
 * plays chained coin and star fly effects, after which FlyEnd saves stage progress and returns to
 * the map.
 */
using UnityEngine;
using System;
using Facebook.Unity;
using GameAnalyticsSDK.Wrapper;

public class UIStageWin : UIWindow
{
    Animator m_animator;
    Transform m_star;
    Transform m_starTpPos;
    Transform m_coin;
    UILabel m_goldTxt;
    UIButton m_plusRewardBtn;
    /// <summary>
    /// Gold shown on the label; OnUpdate raises it one per frame until it reaches m_nextGoldNum.
    /// </summary>
    int m_goldNum;
    int m_nextGoldNum;
    /// <summary>
    /// Guards OnBackKey so only one fly-effect chain starts per showing; OnShow sets it back to
    /// false.
    /// </summary>
    bool m_isEffect;
    bool show_flag;
    public override void OnCreate()
    {
        UnityEngine.Debug.Log("MyLog: UIStageWin_OnCreate");
        // Because this key is stored here, the HasKey check in OnShow clears the rating-prompt
        // flag whenever the key exists.
        DB.SetInt("UICommentHasGoToStore", 1);
        base.OnCreate();
        m_goldTxt = GetChildComponent<UILabel>("GoldTxt");
        m_star = GetChildComponent<Transform>("Star");
        m_starTpPos = GetChildComponent<Transform>("Star");
        m_coin = GetChildComponent<Transform>("Coin");
        m_animator = GetChildComponent<Animator>("Ani");
        AddChildComponentMouseClick("CloseBtn", OnBackKey);

        m_plusRewardBtn = AddButtonClick("PlusRewardBtn", OnPlusRewardBtn);

        UISprite darkSide = GetChildComponent<UISprite>("DarkSide");
        // Sizes the dimming sprite to the application's width and height plus 2 in each direction.
        darkSide.width = CastleApplication.Singleton.Width + 2;
        darkSide.height = CastleApplication.Singleton.Height + 2;
    }

    public override void OnShow()
    {
        base.OnShow();
        UnityEngine.Debug.Log("MyLog: UIStageWin_OnShow interGaming->false");
        FacebookGameObject.interGaming = false;

        if(HudManager.Instance.mediaFlag != 0)
        {
            HudManager.Instance.ShowInterAd_random(this.GetType().Name, 40, true);
        }

        // Climbs three parents from the Star transform to reach the continue text, and hides it by
        // scaling it to zero.
        m_starTpPos.parent.parent.parent.Find("Body/Ani/ClickContinueTxt").localScale = Vector3.zero;

        m_coin.gameObject.SetActive(true);
        m_goldTxt.gameObject.SetActive(true);
        m_star.gameObject.SetActive(true);

        m_goldTxt.text = m_goldNum.ToString();
        HudManager.Instance.ShowRes();
        m_isEffect = false;

        AudioController.StopMusic();
        Util.PlaySound("38UIWin");

        bool needToUnlockAchievementComment = false;

        // Sets the flag if the current stage matches any entry, so listed stages are where the
        // rating prompt can appear.
        for (int i = 0; i < CustomConfig.CommentStage.Length; i++)
        {
            if (GlobalVars.CurStageNum == CustomConfig.CommentStage[i])
            {
                needToUnlockAchievementComment = true;
            }
        }

        if (DB.HasKey("UICommentHasGoToStore"))
        {
            needToUnlockAchievementComment = false;
        }

        if (needToUnlockAchievementComment && show_flag)
        {
            UIWindowManager.Singleton.GetUIWindow<UICommentStar>().ShowWindow();
        }
        else if(DB.HasKey("UICommentGoToStore") && show_flag)
        {
            DB.DeleteKey("UICommentGoToStore");

            if (GameEnviroment.Instance.EnableGA)
                GA_Wrapper.AddDesignEvent("Comment:ShowGotoStore_Level" + GlobalVars.CurStageNum);

            UIMessageBoxConfirm.Show(Localization.Get("GoToCommentText"), () =>
            {
                AppStoreBinding.GotoComment(GameEnviroment.Instance.RateUrl);
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddDesignEvent("Comment:GotoStore_Level" + GlobalVars.CurStageNum);

            }, () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddDesignEvent("Comment:CancleGotoStore_Level" + GlobalVars.CurStageNum);
            },
            Localization.Get("GoToCommentTitle"));
        }

        else
        {
            ShowAds("success", () =>
            {
                if (GameEnviroment.Instance.EnableGA)
                    GA_Wrapper.AddDesignEvent(string.Format("Ads:ShowInsertAd:success:{0:D3}", GlobalVars.CurStageNum));
            });
        }

        // The try count is read and then deleted, so the next stage starts its count from nothing.
        int tryTimeThisStage = DB.GetInt("StageTryTime");
        DB.DeleteKey("StageTryTime");

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Win", GlobalVars.CurStageNum));
            GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Win,TryTime:{1}", GlobalVars.CurStageNum, tryTimeThisStage));
            GameStat.GALevelProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Complete);
        }

        if (GlobalVars.CurStageNum == 1)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage1UseStep1);
            GlobalVars.InvokeStarterStep(StarterStep.Stage1UseStep2);
            GlobalVars.InvokeStarterStep(StarterStep.Stage1UseStep3);
            GlobalVars.InvokeStarterStep(StarterStep.Stage1Win);
        }

        // The double-reward button appears only when a video can play right now.
        if (GlobalVars.Ads.CanPlayVideo(string.Empty))
        {
            m_plusRewardBtn.gameObject.SetActive(true);
        }
        else
        {
            m_plusRewardBtn.gameObject.SetActive(false);
        }
        // A zero-length crossfade jumps straight to the Normal state, undoing the "end" trigger
        // set while closing an earlier showing.
        m_animator.CrossFade("Normal", 0f);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Example: m_goldNum 23 doubled to a target of 46 counts up over 23 frames.
        if (m_nextGoldNum > m_goldNum)
        {
            m_goldNum++;
            m_goldTxt.text = m_goldNum.ToString();
        }
    }

    public static void ShowAds(string id, Action cb)
    {
        // The ad interval is refreshed before the interstitial is requested; music pauses only
        // inside the ad callback, just before cb runs.
        GlobalVars.RefreshADInterval();

        GlobalVars.Ads.ShowInsertAD(id, () =>
        {
            Util.PauseMusic();
            cb.Invoke();
        });
    }

    public static void Show(int bombNum)
    {
        var win = UIWindowManager.Singleton.GetUIWindow<UIStageWin>();
        // Example: a base of 20 with 3 bombs gives 23 gold, and 46 on a hard stage.
        var gold = CustomConfig.LevelPassBaseGold + bombNum;
        if (GlobalVars.CurStageData.IsHardStage)
        {
            gold *= 2;
        }
        // Both fields start equal so no count-up runs until a video reward raises the target.
        win.m_goldNum = gold;
        win.m_nextGoldNum = gold;
        GameState.Instance.PopUpWindow(win);
        // One heart is added each time the window is shown through this method.
        HeartManager.AddHeart(1);
    }

    public override void OnBackKey()
    {
        // Closing is ignored while the rating or message window is open, so those dialogs are
        // answered first.
        if (UIWindowManager.Singleton.IsVisible<UICommentStar>())
        {
            return;
        }
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
        {
            return;
        }
        // Hiding the button here stops a video reward from doubling gold after collection has
        // started.
        m_plusRewardBtn.gameObject.SetActive(false);
        if (!m_isEffect)
        {
            m_isEffect = true;
            // The chain runs in order: coins fly with the currently displayed amount, the animator
            // gets "end", one star flies, then FlyEnd runs after a delay of 1.
            HudManager.Instance.PlayFlyEffect(HudFlyEffect.Coin, m_coin, m_goldNum, () =>
            {
                m_animator.SetTrigger("end");
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.Star, m_star, 1, () =>
                {
                    Timer.AddDelayFunc(1, FlyEnd);
                });
            });
        }
    }

    void FlyEnd()
    {
        UnityEngine.Debug.Log("MyLog: UIStageWin_FlyEnd");
        // Progress advances only when the cleared stage is the newest available one, so replaying
        // an earlier stage changes no saved counts.
        if (GlobalVars.CurStageNum == LocalUser.Current.StageAvailableCount)
        {
            LocalUser.Current.FinishedStageCount += 1;
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
            LocalUser.Current.StageAvailableCount += 1;
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);

            AdjustManager.Singleton.SetCount("pass_lv", LocalUser.Current.FinishedStageCount);
            // The payer-level count is reported only for users at the Payer level.
            if (LocalUser.Current.GetPayLevel() == PayLevel.Payer)
            {
                AdjustManager.Singleton.SetCount("pay_user_lv", LocalUser.Current.FinishedStageCount);
            }
            UserData.Singleton.UploadUserData();
        }
        // Returns to the map whether or not progress advanced.
        GameState.Instance.BackToMap();
    }

    void OnPlusRewardBtn()
    {
        Util.PauseMusic();

        // The callback is registered before the video starts, and only a finished video grants the
        // reward.
        FacebookGameObject.instance.SetRewardForVideo("UIStageWin", (bool isfinish)=> {
            if (isfinish)
            {
                RewardForVideo();
            }
        });
        HudManager.Instance.ShowRewardMediaVideo(this.GetType().Name);
    }

    public void RewardForVideo()
    {
        // Doubles the target, not the shown value, so OnUpdate animates the extra gold in.
        m_nextGoldNum *= 2;
        m_plusRewardBtn.gameObject.SetActive(false);
        Util.ResumeMusic();
    }
}
