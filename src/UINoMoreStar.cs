/*
 * Pop-up shown when stars run out; its play button opens the next available stage, or a
 * coming-soon message once no stage is left.
 */
using UnityEngine;

public class UINoMoreStar : UIWindow {


    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("CloseBtn", OnBackKey);
        AddChildComponentMouseClick("PlayBtn", OnPlay);
    }

    public override void OnShow()
    {
        base.OnShow();
        MapGlobal.Blur(true);
    }

    public override void OnHide()
    {
        base.OnHide();
        
        MapGlobal.Blur(false);
        SingletonClass<HudManager>.Instance.ShowInterAd(this.GetType().Name, 20);
    }

    void OnPlay()
    {
        // An available count above TotalStageCount means every stage is already open, e.g. 101
        // available with 100 stages.
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
        {
            CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
            UIMessageBoxConfirm.Show(Localization.Get("MissionComplete"), null, null, Localization.Get("Comming_Soon"));
            return;
        }
		SingletonClass<HudManager>.Instance.HideAllItem();
        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
        GlobalVars.CurStageNum = LocalUser.Current.CurStageNum;
        UIStageInfo.Show();
    }

}
