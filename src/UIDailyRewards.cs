using UnityEngine;

/// <summary>
/// The daily reward, offered once a day on the map (LoginState pops it when
/// LocalUser.CanGetDailyReward allows): the player watches a video and gets the video coins
/// (CustomConfig.WatchVideoCoin). The claim is recorded as LocalUser's DailyGetRewardDay (today
/// as yymmdd) and DailyRewardedDay (the streak index), which CanGetDailyReward reads.
/// </summary>
public class UIDailyRewards : UIWindow
{
    private UILabel m_day;
    private int m_rewardIndex;

    public override void OnCreate()
    {
        base.OnCreate();
        m_day = GetChildComponent<UILabel>("DayNum");
        AddChildComponentMouseClick("GetBtn", OnGetBtn);
        AddChildComponentMouseClick("CloseBtn", OnBackKey);
    }

    public override void OnShow()
    {
        base.OnShow();
        LocalUser.Current.CanGetDailyReward(out m_rewardIndex);
        // The days of a week's streak are shown 1 to 7.
        m_day.text = ((m_rewardIndex - 1) % 7 + 1).ToString();
    }

    private void OnGetBtn()
    {
        if (!GlobalVars.Ads.CanPlayVideo())
        {
            UIMessageBox.Show(Localization.Get("NoVideo"));
            return;
        }
        Util.PauseMusic();
        GlobalVars.Ads.ShowVideo(() =>
        {
            Util.ResumeMusic();
            Claim();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
    }

    private void Claim()
    {
        System.DateTime now = Util.Now();
        int today = now.Year % 100 * 10000 + now.Month * 100 + now.Day;
        LocalUser.Current.DailyGetRewardDay = today;
        LocalUser.Current.DailyRewardedDay = m_rewardIndex;
        DB.SetInt("DailyGetRewardDay", today);
        DB.SetInt("DailyRewardedDay", m_rewardIndex);

        PaymentManager.GetInstance().AddCoins(CustomConfig.WatchVideoCoin);
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", CustomConfig.WatchVideoCoin, "Ads", "DailyReward");
        }
        SingletonClass<HudManager>.Instance.RefreshMenu();
    }
}
