/*
 * Runs the match-3 game on top of Match3Application: it fixes a 640-unit design height and derives
 * the width, shows a loading panel, creates managers, windows and config data over numbered
 * loading steps, builds login and game states, ticks its managers each frame once loading is done,
 * and passes pause and resume to music, AdjustManager and the ad adapter. It also polls async
 * resource loads queued by LoadAsync and hands each finished asset to its callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CastleApplication : Match3Application
{
    /// <summary>
    /// Set in Init; hides the base class Singleton with the concrete type.
    /// </summary>
    public new static CastleApplication Singleton
    {
        get;
        private set;
    }

    /// <summary>
    /// Height is fixed at 640 and Width is screen width scaled by 640 over screen height; the first
    /// Width is overwritten. For 1920x1080 the factor 0.593 gives Width 1137, not narrow; 1024x768
    /// gives 853, so isNarrowScreen is set.
    /// </summary>
    public override void CalcWH()
    {
        Height = 640;
        Width = 640 * Screen.width / Screen.height + 1;
        Factor3D = 1;
        screenScaleFactor = (float)Height / (float)Screen.height;
        Width = (int)(screenScaleFactor * Screen.width);
        if (Width < 1000) {
            this.isNarrowScreen = true;
        }
    }

    public Rect cameraRect;
    public float screenScaleFactor;
    public bool isIphoneX;
    public bool isNarrowScreen;

    public override void Init()
    {
        CastleApplication.Singleton = this;
        GameObject root = GameObject.Find("NGUIRootUI");
        string prefabName = "LoadingPanel";
        // The loading panel is created under NGUIRootUI before base.Init runs.
        GameObject go = GameObject.Instantiate(Resources.Load("StartObjects/" + prefabName)) as GameObject;
        go.transform.parent = root.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.name = prefabName;

        base.Init();

        UITexture tex = go.transform.FindChild<UITexture>("Texture");
        // The loading texture is two units bigger than the design area each way.
        tex.width = Width + 2;
        tex.height = Height + 2;
        cameraRect = new Rect(0, 0, 1, 1);

        // On narrow screens the width follows the height at 16:9 instead, e.g. height 642 gives
        // 1141, wider than the design width, so the image keeps its proportions.
        if (this.isNarrowScreen) {
            tex.height = Height + 2;
            var rate = 16f / 9;
            tex.width = (int)(tex.height * rate);
        }
        //加载基本数据
        SingletonClass<UserData>.Singleton.CheckDataUpdate();
    }

    /// <summary>
    /// Steps other than 1, 2, 4, 5 and 6 do nothing here.
    /// </summary>
    public override void OnLoadingSteps(int step)
    {
        Debug.Log("Loading step " + step);
        if (step == 1)
        {
            //加载基本数据和缓存,游戏必备信息
            var missionMgr = SingletonClass<CastleMissionManager>.Singleton;
            var collectionMgr = SingletonClass<CollectionManager>.Singleton;
            var immediateEffectMgr = SingletonClass<CastleFlyEffectManager>.Singleton;
            var storyMgr = SingletonClass<StoryManager>.Singleton;
            var cNotification = SingletonClass<CastleNotification>.Singleton;

            CapsConfig.Instance.LoadHardScores();
        }
        else if (step == 2)
        {
            //主界面布局基础数据
            UIWindowManager.Singleton.CreateWindow<UILoading>();
            UIWindowManager.Singleton.CreateWindow<UIStageInfo>();


            if (LocalUser.Current.StageAvailableCount == 1)  // 第一次进入
            {
                UIWindowManager.Singleton.CreateWindow<UIChangeName>();
                UIWindowManager.Singleton.CreateWindow<UIDialog>();
                UIWindowManager.Singleton.CreateWindow<UIDialogBase>();
            }
        }
        else if (step == 4)
        {
            CapsConfig.Instance.LoadLevelMap();
            CapsConfig.Instance.LoadPayScores();
        }
        else if (step == 5)
        {
            var ftem = new FtueManager();

            //处理主界面需要的数据
            HudManager hudManager = SingletonClass<HudManager>.Singleton;
            hudManager.RefreshMenu();
            // TimeStart and the SetCountDaily inside OnLogin do nothing until
            // AdjustManager.SetEnable has run; the time metric then counts seconds from this step.
            AdjustInit.Init();

            SingletonClass<AdjustManager>.Singleton.TimeStart("time");
            SingletonClass<AdjustManager>.Singleton.OnLogin();

            // A saved AdsRemoved flag or any past purchase turns ads off.
            if (DB.GetInt("AdsRemoved") == 1 || PaymentManager.PurchaseInTotal > 0) {
                GlobalVars.Ads.HasBuyRemoveAds = true;
            }
        } else if (step == 6)
        {
            if(LocalUser.Current.StageAvailableCount == 1)
            MapGlobal.PreloadMainRole();
        }
       
    }

    /// <summary>
    /// Unknown state values yield null.
    /// </summary>
    protected override State DoCreateState(int statEnum)
    {
        switch ((StateEnum)statEnum)
        {
            case StateEnum.Login:
                {
                    return new LoginState();//启动界面
                }
            case StateEnum.Game:
                {
                    return new GameState();//游戏界面
                }
        }
        return null;
    }

    //每帧运行
    protected override void DoUpdate()
    {
        // Nothing runs per frame, not even base.DoUpdate, until loading has finished.
        if (!this.m_bLoadingFinished) {
            return;
        }
        base.DoUpdate();
        SingletonClass<CastleMissionManager>.Singleton.Update();
        SingletonClass<CastleCameraEffectManager>.Singleton.Update();
        SingletonClass<CastleFlyEffectManager>.Singleton.Update();
        SingletonClass<CastleNotification>.Singleton.Update();
        // Drives AdjustManager's timed metrics and midnight check.
        SingletonClass<AdjustManager>.Singleton.Update();
        if (this.PerFrameAction != null) {
            this.PerFrameAction();
        }


        //Custom Request
        if (this.loadRequest.Count > 0) {
            for (int i = 0; i < this.loadRequest.Count; i++) {
                // A finished request passes its asset as GameObject to the callback, null if the
                // asset is another type, and is then removed.
                if (this.loadRequest[i].request.isDone) {
                    this.loadRequest[i].cb(this.loadRequest[i].request.asset as GameObject);
                    this.loadRequest.RemoveAt(i);
                }
            }
        }
    }

    public override bool CheckLoadingFinished()
    {
        return FtueManager.IsLoadingFinished();
    }

    public override void EnterLoading()
    {
        GameObject centerAnchor = GameObject.Find("NGUIRootUI/CenterAnchor");
        GameObject prefab = Resources.Load("StartObjects/" + "ColorMaskSprite") as GameObject;
        GameObject go = GameObject.Instantiate(prefab);
        go.transform.parent = centerAnchor.transform;
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.transform.localScale = new Vector3(1, 1, 1);
        go.name = "ColorMaskSprite";
        // The mask sprite is handed to CameraEffectManager and starts hidden.
        CameraEffectManager.Singleton.SetColorMask(go.GetComponent<UISprite>());
        go.gameObject.SetActive(false);
    }

    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
        SingletonClass<RoleLog>.Singleton.CloseStream();
    }

    public override void OnApplicationPause(bool bPause)
    {
        // Pause and resume are ignored until initialization has finished, so AdjustManager and the
        // ads are not touched early.
        if (!GlobalVars.InitFinished) {
            return;
        }
        base.OnApplicationPause(bPause);
        if (bPause)
        {
            if (GlobalVars.UseMusic)
            {
                AudioController.StopMusic();
            }
            SingletonClass<AdjustManager>.Singleton.OnPause();
            GlobalVars.Ads.OnPause();
        }
        else
        {
            if (GlobalVars.UseMusic)
            {
                // Resume picks match music in the three game modes and map music elsewhere.
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
                    || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    Util.PlayMusic("match");
                }
                else {
                    Util.PlayMusic("MapMusic");
                }
            }
            // AdjustManager.OnResume compares against the date stored by OnPause to catch a day
            // change.
            SingletonClass<AdjustManager>.Singleton.OnResume();
            GlobalVars.Ads.OnResume();
        }
    }

    List<LoadRequest> loadRequest = new List<LoadRequest>();
    /// <summary>
    /// Only queues the request; DoUpdate polls it each frame once loading has finished and then
    /// calls cb.
    /// </summary>
    public void LoadAsync(string path, Action<GameObject> cb) {
        var rq = Resources.LoadAsync(path);
        var l = new LoadRequest();
        l.request = rq;
        l.cb = cb;
        this.loadRequest.Add(l);
    }



    class LoadRequest {
        public ResourceRequest request;
        public Action<GameObject> cb;
    }




    public Action PerFrameAction;

    protected override void InitAdsAdapter()
    {
        // AndroidAdapter becomes the global ad adapter.
        GlobalVars.Ads = new AndroidAdapter();
    }

    public override void LoadLocalData() {
        base.LoadLocalData();

        LocalUser.Current.HasBoughtCoinItems = DB.GetIntArray("HasBoughtCoinItems", 0, 10);

    }
}
