/*
 * Boots a Unity match-3 game and carries it from launch to the login screen. The abstract class
 * registers a single static instance, and Init finds the cameras and loading UI, then starts the
 * LoadingRes coroutine. That coroutine builds the subsystems in order, loads saved values through
 * LoadLocalData, tries to log in and reports analytics, moving the loading bar as it goes. Once it
 * sets m_bLoadingFinished, DoFixedUpdate starts ticking the managers on every fixed step. The
 * pause and quit hooks save statistics only when GlobalVars.InitFinished is true. Subclasses
 * supply InitAdsAdapter and can join the sequence through the virtual hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataCenter.Serialize;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using JalvotoWar;
using GameAnalyticsSDK.Wrapper;
using GameAnalyticsSDK;
using BestHTTP;
using DataCenter;
using CodeStage.AntiCheat.ObscuredTypes;
public abstract class Match3Application : BaseApplication
{
    /// <summary>
    /// Set by the constructor. A second construction throws System.Exception and leaves the first
    /// instance in place, so only one application object is ever reachable here.
    /// </summary>
    public static Match3Application Singleton { get; private set; }
    /// <summary>
    /// Holds the last value passed to SetLoadingProgress, on a 0 to 100 scale as LoadingRes uses
    /// it.
    /// </summary>
    public static float LoadingProgress { get; set; }
    public Match3Application()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new System.Exception();
        }

        CalcWH();
    }

    GameObject m_gameArea;
    public GameObject m_loadingHead;
    public UISprite m_loadingBar;
    public GameObject m_firstTimeLabel;
    public GameObject ClipRoot;
    /// <summary>
    /// A read-only view of m_bLoadingFinished, which LoadingRes sets as its last real step. The
    /// setter stores nothing.
    /// </summary>
    public bool LoadingFinished
    {
        get
        {
            return m_bLoadingFinished;
        }
        private set
        {
        }
    }

    /// <summary>
    /// Gates DoFixedUpdate. While it is false, none of the managers are ticked.
    /// </summary>
    protected bool m_bLoadingFinished = false;
    /// <summary>
    /// A breadcrumb that LoadLocalData advances from 1 to 12. If LoadLocalData throws, LoadingRes
    /// puts the last step reached into its analytics event, which shows where loading stopped.
    /// </summary>
    private int loadLocalDataStep;
    protected static int loadingTick;
    /// <summary>
    /// LoadingRes calls this just before it writes GlobalVars.Ads.HasBuyRemoveAds, so an
    /// implementation must leave GlobalVars.Ads non-null.
    /// </summary>
    protected abstract void InitAdsAdapter();
    //--------方法:
    public override void Init()
    {
        // Cameras are found by hierarchy path. A renamed root object makes GameObject.Find return
        // null here.
        GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
        GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");

        //设置loading界面的大小
        var panel = GameObject.Find("LoadingPanel");
        // The loading mask is sized to the application's Width and Height so it matches the screen
        // area.
        var panelMask = panel.transform.FindChild<UITexture>("Texture");
        panelMask.width = this.Width;
        panelMask.height = this.Height;

        // Keeps the player running while the app is unfocused.
        Application.runInBackground = true;
        // These objects are created without keeping a reference. Later code reaches them through
        // static accessors such as UIWindowManager.Singleton.
        new UIWindowManager();

        new TextTable();
        new UIDrawer();
        // Both objects must be found before LoadingRes runs. SetLoadingProgress uses m_loadingBar
        // without a null check, and skips the head only when it is null.
        m_loadingHead = GameObject.Find("LoadingHead");
        m_loadingBar = GameObject.Find("LoadingBar").GetComponent<UISprite>();
        GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();
        Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);
        Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);
        m_startAppTime = Time.realtimeSinceStartup;
        // These keys are passed to DB.InitEncryptionField before LoadLocalData reads any of them.
        DB.InitEncryptionField("Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission", "CurMissionProgress");
        // StartCoroutine runs LoadingRes at once up to its first yield, so progress is already set
        // to 0 before the clip root below is created.
        StartCoroutine(LoadingRes("a", "b"));
        ClipRoot = GameObject.Instantiate(Resources.Load("StartObjects/" + "NGUIClip")) as GameObject;
        GameObject ui = GameObject.Find("NGUIRootGameArea");

        UIRoot root = ui.GetComponent<UIRoot>();
        UIRoot clip_root = ClipRoot.GetComponent<UIRoot>();

        // Copies the game-area root's scaling limits so the clip root scales the same way.
        clip_root.manualHeight = (int)root.manualHeight;
        clip_root.maximumHeight = root.maximumHeight;
        clip_root.minimumHeight = root.minimumHeight;

    }

    /// <summary>
    /// Puts the color mask and the HUD prefab under CenterAnchor at zero local offset and unit
    /// scale. It is not called from this class.
    /// </summary>
    public virtual void EnterLoading()
    {
        GameObject CenterAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");
        GameObject o = Resources.Load("StartObjects/" + "ColorMaskSprite") as GameObject;
        GameObject go2 = GameObject.Instantiate<GameObject>(o);
        // The local position and scale are reset after reparenting because Unity keeps the world
        // transform when the parent changes.
        go2.transform.parent = CenterAnchor.transform;
        go2.transform.localPosition = new Vector3(0, 0, 0);
        go2.transform.localScale = new Vector3(1, 1, 1);
        go2.name = "ColorMaskSprite";
        // Needs CameraEffectManager to have been constructed, which LoadingRes does at the 40%
        // step.
        CameraEffectManager.Singleton.SetColorMask(go2.GetComponent<UISprite>());

        GameObject hudObj = Resources.Load("UIPerfab/UIHud") as GameObject;
        GameObject hudObj1 = GameObject.Instantiate<GameObject>(hudObj);
        hudObj1.transform.parent = CenterAnchor.transform;
        hudObj1.transform.localPosition = new Vector3(0, 0, 0);
        hudObj1.transform.localScale = new Vector3(1, 1, 1);
        hudObj1.name = "UIHud";


    }

    protected override void DoFixedUpdate()
    {
        base.DoFixedUpdate();
        // GameUserItemManager.Instance is used below without a null check. That works because
        // LoadingRes constructs it before it sets the flag.
        if (!m_bLoadingFinished)
        {
            return;
        }
        GameUserItemManager.Instance.Update();
        if (CloudStore.Instance != null)
        {
            CloudStore.Instance.Update();
        }
        if (RankManager.Singleton != null)
        {
            RankManager.Singleton.Update();
        }
         WindowHelper.Update();

        if (SocialLoginManager.Instance != null)
        {
            SocialLoginManager.Instance.Update();
        }
        if (HudManager.Instance != null)
        {
            HudManager.Instance.Update();
        }
    }

    /// <summary>
    /// Counts missed chances to refill hearts for the statistics, then saves them.
    /// </summary>
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        if (!GlobalVars.InitFinished)
        {
            return;
        }
        // Quitting with zero hearts lowers the pay score. Owning any heart item takes precedence
        // over coins. Coins count only when they are strictly more than the price of
        // Item_AddOneHeart.
        if (HeartManager.HeartCount == 0)
        {
            LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit);
            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart++;
            }
            else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
            {
                LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart++;
            }   
        }
        // Statistics are saved only when both the user and the statistics object exist.
        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.Save();
        }

    }

    public override void OnApplicationPause(bool bPause)
    {
        base.OnApplicationPause(bPause);
        if (!GlobalVars.InitFinished)
        {
            return;
         }
        Debug.Log("App Paused = " + bPause);
        // Pausing saves statistics before it pauses audio. Resuming brings back social login
        // before audio.
        if (bPause)
        {
            LocalUser.Current.GameStatistics.Save();
            AudioController.PauseAll(1);
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnPause();
            }
        }
        else
        {
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnResume();
            }
            AudioController.UnpauseAll(1);
        }
    }

    /// <summary>
    /// Sends a design event the first time an item is used. "None" is rejected with an error log.
    /// </summary>
    public void SubmitUseItemData(string itemName)
    {
        if(itemName == "None")
        {
            Debug.LogError("Item None");
            return;
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            // For example, CurStageNum 12 gives "12Stage", so the event is "FirstUseItem:12Stage"
            // with GetPlayTime as its value.
            string designEvt = string.Format("{0}Stage", GlobalVars.CurStageNum);
            // UsedItemCount rises on every call while analytics is enabled. Because of that, the
            // first-use event fires only while the count is still 0.
            int usedItemCount = DB.GetInt("UsedItemCount");
            if (usedItemCount == 0)
            {
                GA_Wrapper.AddDesignEvent("FirstUseItem:" + designEvt, GetPlayTime());
            }
            DB.SetInt("UsedItemCount", usedItemCount + 1);
        }

    }

    /// <summary>
    /// Fills in defaults for missing keys, then copies the stored values into LocalUser.Current,
    /// GlobalVars, ChallengeManager, PaymentManager and HeartManager. LoadingRes calls it inside a
    /// try block, so an exception skips every step after it.
    /// </summary>
    public virtual void LoadLocalData()
    {
        try
        {
            // Has its own try block, so a failing ServerFlag is logged with the "1:" prefix and
            // loading continues.
            ServerFlag serverFlag = new ServerFlag();
        }
        catch (Exception e)
        {
            Debug.LogError("1:" + e.ToString());
        }
        // A null user is only logged here. The reads below would then throw, and LoadingRes
        // catches that with the current loadLocalDataStep.
        if (LocalUser.Current == null)
        {
            Debug.LogError("2:LocalUser.Current is null");
        }
        if (DB.HasKey("kiitoken") && CloudInitializing.Instance != null)
        {
            // A stored kiitoken shorter than 60 characters, with the ZYMobile server type, is
            // moved to savedtoken. The key is then deleted and the in-memory token cleared.
            if (DB.GetString("kiitoken").Length < 60 && CloudInitializing.Instance.ServerType == CloudServerType.ZYMobile)
            {
                DB.SetString("savedtoken", DB.GetString("kiitoken"));
                DB.DeleteKey("kiitoken");
                CloudInitializing.Instance.Token = null;
            }
        }

        loadLocalDataStep = 1;

        //以下是本地存儲讀取
        //-----------------------檢測是否存在
        if (!DB.HasKey("HasBuyStartPack")) {
            DB.SetInt("HasBuyStartPack", 0);
        }
        if (!DB.HasKey("HasBuySalePackage")) {
            DB.SetInt("HasBuySalePackage", 0);
        }
        if (!DB.HasKey("LastShowSalePackageDay")) {
            DB.SetInt("LastShowSalePackageDay", 0);
        }

        if (!DB.HasKey("LastConfigDownloadDay"))
        {
            DB.SetInt("LastConfigDownloadDay", 0);
        }
        if (!DB.HasKey("UsePush"))
        {
            DB.SetInt("UsePush", 1);
        }

        if (!DB.HasKey("HasGiveFacebookGold"))
        {
            DB.SetInt("HasGiveFacebookGold", 0);
        }
        if (!DB.HasKey("StageAvailableCount"))
        {
            // Unlike the other keys, this default comes from the current LocalUser value, not from
            // a constant.
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
        }
        if (!DB.HasKey("HasPay5MoreStepWithMoney"))
        {
            DB.SetInt("HasPay5MoreStepWithMoney", 0);
        }
        if (!DB.HasKey("ChallengeDay"))
        {
            DB.SetInt("ChallengeDay", 0);
        }
        if (!DB.HasKey("Reputation"))
        {
            DB.SetInt("Reputation", 0);
        }

        if (!DB.HasKey("PetPoint"))
        {
            DB.SetInt("PetPoint", 0);
        }

        if (!DB.HasKey("Sentiment"))
        {
            DB.SetInt("Sentiment", 0);
        }
        if (!DB.HasKey("DisplayName"))
        {
            DB.SetString("DisplayName", "User");
        }
        if (!DB.HasKey("LocalHead"))
        {
            DB.SetInt("LocalHead", 1);
        }
        if (!DB.HasKey("ChallengeTakePetCount"))
        {
            DB.SetInt("ChallengeTakePetCount", 1);
        }
        if (!DB.HasKey("NeedSaveUserInfo"))
        {
            DB.SetInt("NeedSaveUserInfo", 0);
        }
        if (!DB.HasKey("GameStatistics"))
        {
            DB.SetString("GameStatistics", string.Empty);
        }
        if (!DB.HasKey("SentimentChance"))
        {
            DB.SetInt("SentimentChance", 3);
        }
        if (!DB.HasKey("RollbackVersion"))
        {
            // Defaults to the running client version. LoadingRes overwrites it on a version
            // change.
            DB.SetInt("RollbackVersion", GameEnviroment.Instance.clientVersionNumber);
        }
        if (!DB.HasKey("GuideRewardLevel"))
        {
            DB.SetInt("GuideRewardLevel", 0);
        }
        

        //-----------------------讀取
        int localTotalStageCount = DB.GetInt("LocalTotalStageCount", 100);
        loadLocalDataStep = 2;
        // LoadingRes constructs CapsConfig before this method runs, so the total stage count used
        // for clamping below is already known.
        LocalUser.Current.StageAvailableCount = DB.GetInt("StageAvailableCount");
        LocalUser.Current.FinishedStageCount = DB.GetInt("FinishedStageCount");
        loadLocalDataStep = 3;

        // Clamps to the range 1 to CapsConfig.TotalStageCount. For example, a stored 0 becomes 1,
        // and a stored 250 with a total of 200 becomes 200.
        if (LocalUser.Current.StageAvailableCount == 0)
        {
            LocalUser.Current.StageAvailableCount = 1;
        }
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
        {
            LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;
        }
        loadLocalDataStep = 4;
        // Play resumes at the highest stage that is available.
        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
        PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
        loadLocalDataStep = 5;
       LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);
        loadLocalDataStep = 6;
        LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");
        LocalUser.Current.Reputation = DB.GetInt("Reputation");
        LocalUser.Current.PetPoint = DB.GetInt("PetPoint");
        LocalUser.Current.DisplayName = DB.GetString("DisplayName");
        LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");
        LocalUser.Current.RemoveADS = DB.GetInt("RemoveAD", 0);
        try
        {
            // A head value without "http" is treated as a number and capped at 6, so "9" becomes
            // "6". If the conversion throws, the error is logged with "3:" and the value read is
            // kept.
            if (!LocalUser.Current.LocalHead.Contains("http"))
            {
                LocalUser.Current.LocalHead = Math.Min(6, LocalUser.Current.LocalHead.ToInt()).ToString();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("3:" + e.ToString());
        }
        loadLocalDataStep = 7;
        LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");

        LocalUser.Current.Coins = DB.GetInt("Coins");
        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
        LocalUser.Current.VipStartDay = DB.GetInt("VipStartDay");
        LocalUser.Current.VipRewardedDay = DB.GetInt("VipRewardedDay");
        LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay");
        LocalUser.Current.DailyGetRewardDay = DB.GetInt("DailyGetRewardDay");
        LocalUser.Current.DailyRewardedDay = DB.GetInt("DailyRewardedDay");
        loadLocalDataStep = 8;
        LocalUser.Current.HardScore = DB.GetFloat("HardScore", 15);
        LocalUser.Current.TotalStep = DB.GetInt("TotalStep", 0);
        LocalUser.Current.HardScoresCountArray = DB.GetIntArray("HardScoresCountArray", 0, 25);
        LocalUser.Current.PayScore = DB.GetFloat("PayScore", 15);
        LocalUser.Current.PayScoresCountArray = DB.GetIntArray("PayScoresCountArray", 0, 25);
        LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, 5);
        loadLocalDataStep = 9;
        // With challenges disabled, the flag is forced to 0. Otherwise it opens once
        // StageAvailableCount reaches OpenChallengeStageNum, and the 1 is written back so it stays
        // open later.
        if (!GameEnviroment.Instance.UseChallenge)
        {
            ChallengeManager.HasOpenChallenge = 0;
        }
        else
        {
            ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
            if (ChallengeManager.HasOpenChallenge == 0 && LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
                DB.SetInt("HasOpenChallenge", 1);
            }
        }

        loadLocalDataStep = 10;
        // MoreEffect is written by CheckFirstRun, which runs after this method. On a first run,
        // CheckFirstRun therefore sets UseShaderEffects again.
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0;
        ChallengeManager.CanGetChallengeRewardLevelToday = DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, 5);
        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        loadLocalDataStep = 11;
        if (!DB.HasKey("FinishedStageCount"))
        {
            GlobalVars.NeedSaveUserInfo++;
            DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        }
        loadLocalDataStep = 12;
        ServerFlag.NeedRefreshCapConfig = true;
        GlobalVars.UsePush = DB.GetInt("UsePush");
        GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo");
        GlobalVars.ABTest = DB.GetInt("ABTest");
        LocalUser.Current.LastLoginDay = DB.GetInt("LastLoginDay", 0);
        LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay", 0);
        LocalUser.Current.LastClickChallengeStartDay = DB.GetInt("LastClickChallengeStartDay", -1);
        // Overwrites the stored total with the current configured total.
        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);

        GlobalVars.RefreshADInterval();
        // A missing maximum is stored as 5. ReadHeart runs only after the maximum is known.
        if (DB.HasKey("MaxHeartCount"))
        {
            HeartManager.MaxHeartCount = DB.GetInt("MaxHeartCount");
        }
        else
        {
            HeartManager.MaxHeartCount = 5;
            DB.SetInt("MaxHeartCount", 5);
        }
        HeartManager.ReadHeart();
    }

    /// <summary>
    /// A subclass hook. LoadingRes calls it with 1, 2, 4, 3, 5, 6 in that order.
    /// </summary>
    public virtual void OnLoadingSteps(int step)
    {

    }

    /// <summary>
    /// Builds the subsystems in a fixed order and moves the bar from 0 to 100. It yields between
    /// groups of steps so the screen can redraw. Later steps depend on earlier ones: CapsConfig
    /// comes before LoadLocalData, and GameUserItemManager comes before the finished flag.
    /// </summary>
    private IEnumerator LoadingRes(string id, string url)
    {
        SetLoadingProgress(0);
        // Waits one frame so the bar shows 0 before the work begins.
        yield return 0;
        string statistics = DB.GetString("GameStatistics");
        // The statistics string is read here and handed to RunAsync. The wait loop below holds
        // loading until GameStatistics becomes non-null.
        RunAsync(() => { LocalUser.Current.InitStatisticsData(statistics); }, () => { });
        HTTPUpdateDelegator.CheckInstance();
        HTTPManager.KeepAliveDefaultValue = true;
        SetLoadingProgress(1);
        yield return 0;
        InitAnalytics();
        SetLoadingProgress(5);
        yield return 0;
        // Unity reports systemMemorySize in megabytes, so devices under 600 MB switch to
        // low-memory mode.
        if (SystemInfo.systemMemorySize < 600)
        {
            GlobalVars.LowMemMode = true;
            if (GameEnviroment.Instance.EnableGA)
            {
                GA_Wrapper.AddDesignEvent("Mem Not Enough");
            }
        }
        Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);
        Initor.InitPayment();
        PaymentManager.GetInstance().Init();
        SetLoadingProgress(7);
        yield return new WaitForEndOfFrame();
        new CloudStore();
        new CloudLoginManager();
        new CloudSyncManager();
        SetLoadingProgress(10);
        yield return new WaitForEndOfFrame();
        Debug.Log("Cur client version = " + GameEnviroment.Instance.clientVersionNumber
                    + " Last client version = " + DB.GetInt("LastClientVersion"));
        // On a version change, the old ClientVersion becomes LastClientVersion and
        // RollbackVersion, and the downloaded config keys are deleted. For example, stored 12 and
        // current 13 give LastClientVersion 12, RollbackVersion 12 and ClientVersion 13. On a
        // first install the stored value is 0, so LastClientVersion takes the current version.
        if (GameEnviroment.Instance.clientVersionNumber != DB.GetInt("ClientVersion"))
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");
            if(GlobalVars.LastClientVersionNumber == 0)
            {
                GlobalVars.LastClientVersionNumber = GameEnviroment.Instance.clientVersionNumber;
            }
            DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);
            DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
            DB.SetInt("ClientVersion", GameEnviroment.Instance.clientVersionNumber);
            DB.DeleteKey("DownloadedConfigVersion");
            DB.DeleteKey("DownloadedConfigContent");
            DB.DeleteKey("DownloadedNetResource");

        }
        else
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");
        }
        // The downloaded config is loaded before CapsConfig is constructed and before it reads
        // gift bags and items.
        CloudLoginManager.Instance.LoadDownloadConfig();
        new CapsConfig();
        CapsConfig.Instance.LoadGiftBag();
        CapsConfig.Instance.LoadItems();
        SetLoadingProgress(15);
        yield return 0;
        // A crash in LoadLocalData is reported with the step reached, and loading goes on with
        // whatever values were set.
        try
        {
            LoadLocalData();
        }
        catch (Exception e)
        {
            GA_Wrapper.AddDesignEvent("Init crash at LoadLocalData "+loadLocalDataStep);
            Debug.LogError(e.ToString());
        }
        OnLoadingSteps(1);
        CheckFirstRun();
        // Read after CheckFirstRun, which writes 0 on a first run.
        m_playTime = DB.GetFloat("PlayTime");
        RefreshLoginCount();
        yield return 0;
        SetLoadingProgress(20);
        SocialLoginManager.Init();
        yield return 0;
        CloudSyncManager.Instance.InitCustomerSyncMethod();
        TryToLogin();
        yield return 0;
        SetLoadingProgress(25);
        OnLoadingSteps(2);
        GlobalVars.InvokeStarterStep(StarterStep.GameInited);
        InitAdsAdapter();
        Debug.Log("------------------" + GlobalVars.Ads + "-------------------");
        // Ads are off when the AdsRemoved flag is 1, or when total purchases are strictly above
        // the PurchaseRemoveAds threshold.
        if (DB.GetInt("AdsRemoved") == 1
           || PaymentManager.PurchaseInTotal > GameEnviroment.Instance.PurchaseRemoveAds)
        {

            GlobalVars.Ads.HasBuyRemoveAds = true;
        }
        else
        {
            GlobalVars.Ads.HasBuyRemoveAds = false;
        }
        SetLoadingProgress(30);
        yield return 0;
        OnLoadingSteps(4);
        new CameraEffectManager();
        new FilterWord();
        new GameUserItemManager();
        SetLoadingProgress(40);
        yield return new WaitForEndOfFrame();
        new PetManager();
        Initor.InitPetScoreColor();
        new RankManager();
        SetLoadingProgress(45);
        yield return 0;
        OnLoadingSteps(3);
        SetLoadingProgress(50);
        yield return 0;
        SetLoadingProgress(55);
        yield return 0;
        // When shader effects are on, both effects are created once here, at a far-off position.
        if (GameEnviroment.Instance.UseShaderEffects)
        {
            Debug.Log("Cache shader effects...");
            CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);
            CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);
        }
        OnLoadingSteps(5);
        SetLoadingProgress(60);
        yield return 0;
        int progress = 90;
        float tempTimer = Time.realtimeSinceStartup;
        // Checks once per frame until the subclass check, the async statistics, CloudStore and
        // FilterWord all report ready. FTUE is rebuilt whenever FtueManager asks for a reload.
        while (!CheckLoadingFinished() || LocalUser.Current.GameStatistics == null || CloudStore.isInitFinished == false
            || FilterWord.isInitFinished == false)
        {
            if (FtueManager.Instance != null && FtueManager.IsNeedReload())
            {
                FtueManager.Instance.InitFtue();
            }
           if(LocalUser.Current.GameStatistics == null)
           {
               Debug.Log("LocalUser.Current.GameStatistics == null");
           }
            Debug.Log("************** wait async loading ServerManager.isInitFinished = " + CloudStore.isInitFinished +" FilterWord.isInitFinished = "+ FilterWord.isInitFinished);
            if (Time.realtimeSinceStartup - tempTimer > 0.05f)
            {
                if (progress < 96)
                    progress += 2;
                tempTimer = Time.realtimeSinceStartup;
            }
            yield return new WaitForEndOfFrame();
        }
        OnLoadingSteps(6);
        // Safe to call at this point because the loop above guarantees GameStatistics is non-null.
        LocalUser.Current.GameStatistics.Init();
        SubmitUserDescribe();
        SetLoadingProgress(65);
        yield return 0;
        ChangeState((int)StateEnum.Login);
        SetLoadingProgress(70);
        yield return 0;
        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
        // A user whose highest available stage is 1 skips the login window. InitFinished is set
        // and the game starts directly. Every other user sees the login window, with map music if
        // music is on.
        if (LocalUser.Current.StageAvailableCount == 1)
        {
            GlobalVars.InitFinished = true;
            UILogin.EnterGame();
        }
        else
        {
            UILogin loginWindow = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            loginWindow.ShowWindow();
            if (GlobalVars.UseMusic)
            {
                AudioController.PlayMusic("MapMusic");
            }
        }
        SetLoadingProgress(90);
        yield return 0;
        if (PetManager.Singleton != null)
        {
            PetManager.Singleton.InitStage2();
        }
        LoadServerLocalization();
        // Set only after server localization is applied. This is what enables DoFixedUpdate
        // ticking.
        m_bLoadingFinished = true;
        SetLoadingProgress(100);
        yield return 0;
    }


    /// <summary>
    /// 檢查是否已經下載完成，決定LoadingFinished的時機
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckLoadingFinished()
    {
        return true;
    }

    //加載關卡，levelName必須是Build Setting中的名字，缺少場景會導致報錯
    //流程:
    //開始LoadLevel
    //場景加載，流程會切換到NullState
    //場景切換完成，會自動執行一次OnLevelWasLoaded，但流程仍然位於NullState
    //流程必須要在OnLoadLevel中調用，以便切換到一個正確的狀態
    //當流程離開NullState後，場景初始化方法orbject.Awake()才會被調用
    public void LoadLevel(string levelName)
    {
        // Runs the load as a coroutine on this object. The caller returns at once.
        StartCoroutine(LoadLevelEnumerator(levelName));
    }

    public IEnumerator LoadLevelEnumerator(string levelName)
    {

        // Stops the level-play timer for the current stage before the scene changes.
        GA_Wrapper.StopTimerAsLevelPlay(GlobalVars.CurStageNum);
        AsyncOperation async = Application.LoadLevelAsync(levelName);
        yield return async;
        Debug.Log("Loading complete");
        // The state active when the load finishes handles OnLoadLevel, as the flow comment above
        // requires.
        mCurGameState.OnLoadLevel();
    }

    /// <summary>
    /// Offline mode uses the offline path. Otherwise a login is tried only when the network is
    /// reachable. Any exception is logged as a warning and never reaches LoadingRes.
    /// </summary>
    protected void TryToLogin()
    {
        try
        {
            if (GameEnviroment.Instance.OffLineMode)
            {
                CloudLoginManager.Instance.OffLineMode();
            }
            else
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    GlobalVars.LoginTryCount++;
                    GlobalVars.LoginStartTime = (long)Timer.GetSysTimeSinceStartUp();
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GA_Wrapper.AddDesignEvent("LoginTrack:TryTo Login");
                    }
                    if (UIWindowManager.Singleton != null)
                    {
                        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
                    }
                    CloudLoginManager.SetupDeviceId();
                    CloudLoginManager.Instance.AutoLogin();
                    // Social login is repeated only for a user who has logged in before.
                    if (SocialLoginManager.Instance.HasLogined())
                    {
                        SocialLoginManager.Instance.Login();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't connect to Kii Cloud" + e.Message + "  " + e.StackTrace);
        }

    }

    /// <summary>
    /// A missing PlayTime key marks a first run. That run records the start date, turns shader
    /// effects on when graphicsShaderLevel is at least 30, and writes PlayTime 0. Later runs
    /// compute PlayDays from the saved start date.
    /// </summary>
    protected void CheckFirstRun()
    {
       
        try
        {
            if (!DB.HasKey("PlayTime"))
            {
                // Converted with the current culture and parsed back the same way on later runs. A
                // parse failure is caught and logged, and PlayDays is left unchanged.
                DB.SetString("StartDate", Convert.ToString(DateTime.Now));
                Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);
                int shaderLevel = SystemInfo.graphicsShaderLevel;
                if (shaderLevel >= 30)
                {
                    Debug.Log("Open Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = true;
                    DB.SetInt("MoreEffect", 1);
                }
                else
                {
                    Debug.Log("Close Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = false;
                    DB.SetInt("MoreEffect", 0);
                }
                DB.SetFloat("PlayTime", 0);
            }
            else
            {
                if (DB.HasKey("StartDate"))
                {
                    string dateString = DB.GetString("StartDate");

                    DateTime thedate1 = Convert.ToDateTime(dateString);
                    TimeSpan ts = DateTime.Now.Subtract(thedate1).Duration();

                    // Uses the absolute difference, truncated. For example, 2.9 days gives 2.
                    GlobalVars.PlayDays = (int)ts.TotalDays;
                }

            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        // With no Music key, both music and SFX start on. Otherwise each one is on only when its
        // stored value is exactly 1.
        if (!DB.HasKey("Music"))
        {
            DB.SetInt("Music", 1);
            DB.SetInt("SFX", 1);
            GlobalVars.UseMusic = true;
            GlobalVars.UseSFX = true;

        }
        else
        {
            GlobalVars.UseMusic = (DB.GetInt("Music") == 1);
            GlobalVars.UseSFX = (DB.GetInt("SFX") == 1);
        }
        AudioController.Instance.DisableAudio = !GlobalVars.UseSFX;
        AudioController.Instance.musicEnabled = GlobalVars.UseMusic;

    }

    /// <summary>
    /// Returns the cached game area when there is one. Otherwise it creates the area once under
    /// GameAnchorObject[1].
    /// </summary>
    public GameObject LoadGameArea()
    {
        Debug.Log("Load game area");
        if (m_gameArea != null)
        {
            return m_gameArea;
        }
        GameObject go = GameObject.Instantiate(Resources.Load("StartObjects/" + "GameArea")) as GameObject;
        go.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        go.name = "GameArea";
        go.SetActive(true);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        m_gameArea = go;
        Debug.Log("Load game area finished");
        return go;
    }
    /// <summary>
    /// Fill is progress divided by 100. The head's x is the bar's x plus scale times width times
    /// progress over 100. For example, a bar at -300 with width 600, scale 1 and progress 25 puts
    /// the head at -150.
    /// </summary>
    protected void SetLoadingProgress(float progress)
    {
        LoadingProgress = progress;
        this.m_loadingBar.fillAmount = progress / 100f;
        if (this.m_loadingHead != null)
        {
            float xTo;
            Vector3 barPos = this.m_loadingBar.transform.localPosition;
            xTo = barPos.x;
            xTo += this.m_loadingBar.transform.localScale.x * this.m_loadingBar.width * progress / 100f;
            m_loadingHead.LocalPositionX(xTo);
        }
        OnProgressed(progress);
    }

    protected virtual void OnProgressed(float progress)
    {

    }
    /// <summary>
    /// Raises OpenGameCount on every launch. Within the same day of year, LoginCountToday is
    /// incremented. On a new day it resets to 0 and LastLoginDay is updated.
    /// </summary>
    protected void RefreshLoginCount()
    {
        DB.SetInt("OpenGameCount", DB.GetInt("OpenGameCount", 0) + 1);
        int lastLoginDay = LocalUser.Current.LastLoginDay;
        DateTime time = GlobalVars.TimeNow;
        if (time.DayOfYear == LocalUser.Current.LastLoginDay)
        {
            LocalUser.Current.LoginCountToday = DB.GetInt("LoginCountToday");
            LocalUser.Current.LoginCountToday++;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
        }
        else
        {
            LocalUser.Current.LastLoginDay = GlobalVars.TimeNow.DayOfYear;
            LocalUser.Current.LoginCountToday = 0;
            DB.SetInt("LoginCountToday", LocalUser.Current.LoginCountToday);
            DB.SetInt("LastLoginDay", LocalUser.Current.LastLoginDay);

        }
        // The stored EveryDayFlag is removed whenever the login day changed.
        if (lastLoginDay != LocalUser.Current.LastLoginDay)
        {
            DB.DeleteKey("EveryDayFlag");
        }
    }

    /// <summary>
    /// Sends nothing when PlayDays is 0 or less, or when at most 20 stages are available. Otherwise
    /// it sends rate events and a play-time bucket.
    /// </summary>
    public void SubmitUserDescribe()
    {
        if (GlobalVars.PlayDays <= 0)
        {

        }
        else if (LocalUser.Current.StageAvailableCount <= 20)
        {

        }
        else
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                // A rate is sent only when its denominator is above 10 and at least as large as
                // its numerator. For example, 20 no-heart chances with 4 unused gives 1 - 4/20 =
                // 0.8, sent as "0.8".
                if (LocalUser.Current.GameStatistics.NoHeartWithCoinsCount >= LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart
                && LocalUser.Current.GameStatistics.NoHeartWithCoinsCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseCoinsRateWhenNoHeart:{0:N1}", 1 - (float)LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart / LocalUser.Current.GameStatistics.NoHeartWithCoinsCount));
                }

                if (LocalUser.Current.GameStatistics.NoHeartWithItemCount >= LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart
                  && LocalUser.Current.GameStatistics.NoHeartWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemRateWhenNoHeart:{0:N1}", 1 - (float)LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart / LocalUser.Current.GameStatistics.NoHeartWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithItemCount >= LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times
                  && LocalUser.Current.GameStatistics.Failed3TimesWithItemCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseItemWhenFailed3:{0:N1}", (float)LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times / LocalUser.Current.GameStatistics.Failed3TimesWithItemCount));
                }

                if (LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount >= LocalUser.Current.GameStatistics.UseGoldAfterFail3Times
                  && LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount > 10)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:UseGoldWhenFailed3:{0:N1}", (float)LocalUser.Current.GameStatistics.UseGoldAfterFail3Times / LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount));
                }

                if (LocalUser.Current.GameStatistics.UsedItems != null && LocalUser.Current.GameStatistics.UsedItems.Sum() == 0)
                {
                    GA_Wrapper.AddDesignEvent(string.Format("UserLogin:NeverUseItem:0"));
                }
            }
            // Average play time per day picks the first threshold exceeded: 6000, 4800, 3600,
            // 2400, 1800, 1200, 600. For example, 30000 over 10 days is 3000, which lands in the
            // "40Mins" bucket. Only the top bucket also changes the hard score.
            if (GetPlayTime() / GlobalVars.PlayDays > 6000f)
            {
                LocalUser.Current.ChangeHardScore(HardScores.HaveyUser);
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:100Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        // The yesterday event is skipped only when the last challenge click was
                        // exactly one day of year before today. For example, a click on day 40
                        // with today as day 41 sends no event.
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:100Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 4800f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:80Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:80Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 3600f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:60Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:60Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 2400f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:40Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:40Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1800f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:30Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:30Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 1200f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:20Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:20Mins User");
                        }
                    }
                }
            }
            else if (GetPlayTime() / GlobalVars.PlayDays > 600f)
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:10Mins User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:10Mins User");
                        }
                    }
                }
            }
            else
            {
                if (GameEnviroment.Instance.EnableGA)
                {
                    GA_Wrapper.AddDesignEvent("UserLogin:Short User");
                    if (ChallengeManager.HasOpenChallenge == 1)
                    {
                        if (LocalUser.Current.LastClickChallengeStartDay + 1 != GlobalVars.TimeNow.DayOfYear)
                        {
                            GA_Wrapper.AddDesignEvent("Challenge:NoChallengeYesterday:Short User");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a jar:file URL made of Application.dataPath followed by "!/assets".
    /// </summary>
    public static string GetStreamingAssetsPath()
    {
        string basePath = "file://" + UnityEngine.Application.streamingAssetsPath;
        basePath = "jar:file://" + Application.dataPath + "!/assets";
        Debug.Log("**************base_path=" + basePath);
        return basePath;

    }

    protected void InitAnalytics()
    {
    }

    /// <summary>
    /// When CloudLoginManager holds a config string for the current language, its UTF-8 bytes
    /// replace that language's localization. Otherwise the localization is left unchanged.
    /// </summary>
    protected void LoadServerLocalization()
    {
        string content;
        if (CloudLoginManager.Instance.GetConfigString(Localization.language, out content))
        {
            byte[] b = Encoding.UTF8.GetBytes(content);
            Localization.Set(Localization.language, b);
        }
    }
}
