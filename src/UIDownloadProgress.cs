/// <summary>
/// Tells the player that the progress saved in the cloud has been loaded: the stages, stars and
/// coins it holds. RefreshUI writes them again (after the map has been rebuilt from it).
/// </summary>
public class UIDownloadProgress : UIWindow
{
    private UILabel m_stageNum;
    private UILabel m_starNum;
    private UILabel m_coinNum;

    public override void OnCreate()
    {
        base.OnCreate();
        m_stageNum = GetChildComponent<UILabel>("StageNum");
        m_starNum = GetChildComponent<UILabel>("StarNum");
        m_coinNum = GetChildComponent<UILabel>("CoinNum");
        AddChildComponentMouseClick("OkBtn", OnOk);
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
    }

    /// <summary>
    /// Writes the numbers again when the window exists.
    /// </summary>
    public static void RefreshUI()
    {
        UIDownloadProgress window = UIWindowManager.Singleton.GetUIWindowIfExist<UIDownloadProgress>();
        if (window != null)
        {
            window.Refresh();
        }
    }

    private void Refresh()
    {
        m_stageNum.text = LocalUser.Current.FinishedStageCount.ToString();
        m_starNum.text = SingletonClass<UserData>.Singleton.Star.ToString();
        m_coinNum.text = LocalUser.Current.Coins.ToString();
    }

    /// <summary>
    /// Only its button closes it (LoginState ignores the back key while it shows).
    /// </summary>
    private void OnOk()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }
}
