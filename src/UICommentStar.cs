/// <summary>
/// Asks the player to rate the game with one to five stars. Four or five stars open the store
/// page; any rating is asked once ("UICommentHasGoToStore"). Closing without a rating leaves the
/// store question for a later win ("UICommentGoToStore", read by UIStageWin).
/// </summary>
public class UICommentStar : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 1; i <= 5; i++)
        {
            int star = i;
            AddChildComponentMouseClick("Star" + i, () => OnStar(star));
        }
        AddChildComponentMouseClick("CloseBtn", OnBackKey);
    }

    public override void OnBackKey()
    {
        DB.SetInt("UICommentGoToStore", 1);
        HideWindow();
    }

    private void OnStar(int star)
    {
        DB.SetInt("UICommentHasGoToStore", 1);
        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Comment:Star" + star);
        }
        if (star >= 4)
        {
            AppStoreBinding.GotoComment(GameEnviroment.Instance.RateUrl);
        }
        HideWindow();
    }
}
