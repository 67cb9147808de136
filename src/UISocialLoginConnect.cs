/*
 * Shows the progress of a social-network login in a popup and, once the cloud login changes state,
 * clears or re-syncs each game subsystem's data. A static reference set in OnCreate lets
 * RefreshLoginingState either pop the window up or redraw it in place. RefreshState maps the
 * SocialLoginManager state onto the spinner, the status sprite, the buttons and the text. Cloud
 * state changes are handled only while the window is visible. A success while in the Map flow sets
 * a flag, and pressing OK then runs a two-step map reload through the application's per-frame
 * action.
 */
using GameChoice;
using UnityEngine;

public class UISocialLoginConnect : UIWindow
{
    /// <summary>
    /// Points at the last instance that ran OnCreate; while it is null, RefreshLoginingState
    /// returns without doing anything.
    /// </summary>
    private static UISocialLoginConnect m_this;

    private TweenRotation m_loadingAmi;
    private UISprite m_loadingImg;
    private UISprite m_Fbstate;
    private UIButton m_okbtn;
    private UIButton m_cancelBtn;
    private UILabel m_loadingTxt;
    private UITweener m_tweenLoadingIcon;
    /// <summary>
    /// Set by a cloud login success during the Map flow and cleared on every show; OnOk reads it to
    /// decide whether to reload the map.
    /// </summary>
    private bool isReloadMap = false;
    /// <summary>
    /// Holds the unload operation started in ReloadMap so that ReloadMapStep2 can poll it once per
    /// frame.
    /// </summary>
    private AsyncOperation m_reloadMapOperation = null;

    /// <summary>
    /// Time of the last throttled tick in OnUpdate, taken from Timer.GetSysTimeSinceStartUp.
    /// </summary>
    private float m_updatetime = 0;

    public UISocialLoginConnect()
    {

    }

    public override void OnCreate()
    {
        m_this = this;
        base.OnCreate();
        m_loadingImg = GetChildComponent<UISprite>("Loading");
        m_loadingAmi = GetChildComponent<TweenRotation>("Loading");
        m_okbtn = GetChildComponent<UIButton>("OKBtn");
        m_loadingTxt = GetChildComponent<UILabel>("IntroduceLabel");
        m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
        m_tweenLoadingIcon = GetChildComponent<UITweener>("SocialLoadingFB");
        m_tweenLoadingIcon.gameObject.SetActive(true);
        m_Fbstate = m_tweenLoadingIcon.transform.FindComponent<UISprite>("FBState");

        AddChildComponentMouseClick("OKBtn", OnOk);
        // The handler is attached only if the cloud login manager already exists when the window
        // is created; if it doesn't, the window never reacts to cloud state changes.
        if (CloudLoginManager.Instance != null) {
            CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        }
    }

    public static void RefreshLoginingState()
    {
        if (m_this == null)
        {
            return;
        }

        // A hidden window is popped up rather than redrawn, and OnShow calls RefreshState itself;
        // a visible window is redrawn directly.
        if (false == m_this.Visible)
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(m_this);
        }
        else
        {
            m_this.RefreshState();
        }
    }

    private void RefreshState()
    {
        // Success is tested on its own, outside the else-if chain below. Both Success and Failed
        // replace the spinner with the status sprite and leave OK as the only button. Any state
        // not tested here leaves the widgets as they were.
        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success)
        {
            m_Fbstate.gameObject.SetActive(true);
            m_Fbstate.spriteName = "connectFBState1";
            m_loadingImg.gameObject.SetActive(false);
            m_cancelBtn.gameObject.SetActive(false);
            m_okbtn.gameObject.SetActive(true);

            Debug.Log("url = " + CloudLoginManager.Instance.GetUserHeadStr(null));
            // If new progress was downloaded, the text shows the available stage count; otherwise
            // it greets the user by display name.
            if (CloudLoginManager.Instance.GetNewProgress)
            {
                m_loadingTxt.text = string.Format(Localization.Get("LoginSuccessProgressDownloaded"), LocalUser.Current.StageAvailableCount);
            }
            else
            {
                m_loadingTxt.text = string.Format(Localization.Get("LoginSuccess"), LocalUser.Current.GetDisplayName());
            }
        }

        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Failed)
        {
            m_Fbstate.gameObject.SetActive(true);
            m_loadingImg.gameObject.SetActive(false);
            m_okbtn.gameObject.SetActive(true);
            m_cancelBtn.gameObject.SetActive(false);
            m_Fbstate.spriteName = "connectFBState2";
            m_loadingTxt.text = Localization.Get("WaitConnectSocialFaile");
        } else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToKii) {
            m_okbtn.gameObject.SetActive(false);
            m_Fbstate.gameObject.SetActive(false);
            m_loadingImg.gameObject.SetActive(true);
            m_loadingAmi.enabled = true;
            m_loadingTxt.text = Localization.Get("WaitDownloadSocialData");
        } else if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.LoginingToSDK) {
            m_okbtn.gameObject.SetActive(false);
            m_Fbstate.gameObject.SetActive(false);
            m_cancelBtn.gameObject.SetActive(false);
            m_loadingImg.gameObject.SetActive(true);
            m_loadingAmi.enabled = true;
            m_loadingTxt.text = Localization.Get("WaitConnectSocial");
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // The cancel button is hidden and the shutdown flag is reset before the state is drawn, so
        // each showing starts from the same base.
        m_cancelBtn.gameObject.SetActive(false);
        GlobalVars.ShutDownSocialConnecting = false;
        RefreshState();
        // Cleared after RefreshState, so a reload only becomes pending through a login success
        // that arrives while this showing is open.
        isReloadMap = false;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // While the login is Success, the stored time moves forward at most once every 0.5
        // seconds.
        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success && Timer.GetSysTimeSinceStartUp() - m_updatetime > 0.5f)
        {
            m_updatetime = Timer.GetSysTimeSinceStartUp();
        }
    }

    private void Instance_OnLoginStateChange(KiiLoginState state) {
        // Events that arrive while this window is hidden are dropped entirely, including the
        // UnLogin data reset.
        if (false == UIWindowManager.Singleton.IsVisible<UISocialLoginConnect>())
        {
            return;
        }
        // On logout, the stage counters are zeroed both in memory and in DB, and then each
        // manager's data is cleared.
        if (state == KiiLoginState.UnLogin) {
            LocalUser.Current.StageAvailableCount = 0;
            LocalUser.Current.FinishedStageCount = 0;
            DB.SetInt("StageAvailableCount", 0);
            DB.SetInt("FinishedStageCount", 0);
            SingletonClass<UserData>.Singleton.ClearData();
            SingletonClass<CastleMissionManager>.Singleton.ClearData();
            SingletonClass<CollectionManager>.Singleton.ClearData();
            SingletonClass<JungleManager>.Singleton.ClearData();
            SingletonClass<SelectMission>.Singleton.ClearData();
            SingletonClass<BuildingManager>.Singleton.ClearData();
        }
        if (state == KiiLoginState.LoginSuccess) {
            // The two flags are passed by ref to the syncs. CastleMission, Collection and
            // SelectMission share the first one, Jungle and Building share the second. Neither is
            // read after the calls.
            bool track_and_show;
            track_and_show = false;
            bool after_condition;
            after_condition= false;
            SingletonClass<UserData>.Singleton.SyncDataFromServer();
            SingletonClass<CastleMissionManager>.Singleton.SyncDataFromServer(ref track_and_show);
            SingletonClass<CollectionManager>.Singleton.SyncDataFromServer(ref track_and_show);
            SingletonClass<JungleManager>.Singleton.SyncDataFromServer(ref after_condition);
            SingletonClass<SelectMission>.Singleton.SyncDataFromServer(ref track_and_show);
            SingletonClass<BuildingManager>.Singleton.SyncDataFromServer(ref after_condition);
            SingletonClass<StoryManager>.Singleton.SyncDataFromServer();

            // The reload is only queued here; it runs when the player presses OK.
            if (GlobalVars.CurAppFlow == TAppFlow.Map) {
                isReloadMap = true;
            }
        }
    }

    private void OnOk()
    {
        if (isReloadMap) {
            // The loading screen runs ReloadMap and stays up until ReloadMapStep2 hides it by hand
            // after the scene is loaded.
            UILoadingGame.ShowLoadingManualHide(ReloadMap);
        }
        // The popup closes right away, whether or not a reload was started.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    void ReloadMap() {
        HudManager.Instance.HideAllItem();
        LoginState.Instance.CloseAllPopUpWindow();
        UIDownloadProgress.RefreshUI();
        SingletonClass<FeedbackManager>.Singleton.DestroyCurrent();
        SingletonClass<StoryManager>.Singleton.DestroyCurrent();
        // Loading the last scene has to wait until the unload is done, so the wait is handed to
        // the application's per-frame action.
        m_reloadMapOperation = MapGlobal.UnloadMap();
        CastleApplication.Singleton.PerFrameAction = ReloadMapStep2;
    }

    void ReloadMapStep2() {
        // Polled every frame. Once the unload is done, the last scene loads, the HUD map items
        // come back, the per-frame action is cleared so the polling stops, and the loading screen
        // is hidden.
        if (m_reloadMapOperation.isDone)
        {
            MapGlobal.LoadLastScene();
            HudManager.Instance.ShowMapItems();
            CastleApplication.Singleton.PerFrameAction = null;
            UILoadingGame.ManualHide();
        }
    }
}
