using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using UnityEngine;

// The part of the game that the tests lay by hand instead of running the launcher (GameStart does
// that), and the static state they put back: the saved keys, the managers in SingletonClass<T>, the
// settings objects, the map's main role, the application in the login state and a stage's board.
static class GameTestState
{
    // Runs frames until done, for what comes in real time (the game's worker threads, the cloud
    // stand-in's answers); 30 s at the most.
    public static void RunFramesUntil(System.Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < System.TimeSpan.FromSeconds(30))
        {
            FrameLoop.RunFrame();
            Thread.Sleep(1);
        }
    }

    // Every key that these tests' game code saves.
    private static readonly string[] SavedKeys =
    {
        "UserDataStar", "UserDataStar_LocalChange", "UserDataCoin_LocalChange", "UserDataItem_LocalChange", "Coins",
        "LowCoinsTime", "FreeItems", "TimerItems", "HeartCount", "GetHeartTime", "BuildingGroupSelect",
        "BuildingGroupUnlock", "BuildingUnlock", "BuildingAttachUnlock", "BuildingUnlockingBuildingGroup",
        "CastleMissionChapter", "CastleMissionMajorProgress", "CastleMissionFinished", "CastleMissionStep",
        "CastleMissionUnlockingData", "ServerMissionProgress", "MemoryMissionFinished", "FirstMemoryMission",
        "MemoryMissionFtue", "MissionFtue", "SelectMission", "CatName", "CollectionCollected", "FtueType_0",
        "FtueType_1", "StarterStep",
    };

    public static readonly PropertyInfo AppSingleton =
        typeof(CastleApplication).GetProperty("Singleton", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
    private static readonly PropertyInfo Match3AppSingleton =
        typeof(Match3Application).GetProperty("Singleton", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
    private static readonly PropertyInfo BaseAppSingleton = typeof(BaseApplication).GetProperty("BaseSingleton");
    private static readonly PropertyInfo EffectsSingleton = typeof(CameraEffectManager).GetProperty("Singleton");
    private static CastleApplication s_savedApp;
    private static Match3Application s_savedMatch3App;
    private static BaseApplication s_savedBaseApp;
    private static CameraEffectManager s_savedEffects;
    private static GameObject s_savedCamera;

    public static void DeleteSavedKeys()
    {
        for (int i = 0; i < SavedKeys.Length; i++)
        {
            DB.DeleteKey(SavedKeys[i]);
        }
        PlayerPrefs.Save();
    }

    // The game's managers live in SingletonClass<T> for the whole run; each test starts them anew.
    public static void ResetSingletons()
    {
        Reset<UserData>();
        Reset<CastleMissionManager>();
        Reset<BuildingManager>();
        Reset<StoryManager>();
        Reset<FeedbackManager>();
        Reset<HudManager>();
        Reset<MemoryMission>();
        Reset<SelectMission>();
        Reset<CollectionManager>();
        Reset<PreGameItem>();
        Reset<AdjustManager>();
        Reset<MapObjectSort>();
        Reset<RoleLog>();
    }

    public static void Reset<T>() where T : class, new()
    {
        typeof(SingletonClass<T>).GetField("_Singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // A first start: nothing saved, no manager made yet, a new player.
    public static void StartFresh()
    {
        FrameLoop.Reset();
        DeleteSavedKeys();
        ResetSingletons();
        LocalUser.Current = new LocalUser();
    }

    // The game's settings objects, the device clock instead of the server's (no one is signed in).
    public static void StartSettings()
    {
        GameEnviroment.Instance = new GameObject("GameEnviroment").AddComponent<GameEnviroment>();
        GameEnviroment.Instance.OpenDevModeOnMobile = true;
        GlobalVars.Ads = new AndroidAdapter();
        new CapsConfig();
    }

    // A first start of the castle: the HUD under the UI root and the settings objects.
    public static void StartCastle()
    {
        StartFresh();
        GameObject root = new GameObject("NGUIRootUI");
        new GameObject("CenterAnchor").transform.parent = root.transform;
        StartSettings();
        new GameObject("CastleEnviroment").AddComponent<CastleEnviroment>();
    }

    // The main role on the map's terrain, whose prefab points its PrefabRef at the role's 3D model
    // (drawn off the map).
    public static MainRoleController AddMainRole()
    {
        GameObject role = new GameObject("MainRole");
        role.transform.parent = MapGlobal.MapTerrain;
        role.AddComponent<PrefabRef>().prefabPath = "Map/Role/MainRole3D";
        MapGlobal.MainRole = role.AddComponent<MainRoleController>();
        return MapGlobal.MainRole;
    }

    // Only its screen size is read (the launcher is not run).
    public static CastleApplication NewApp()
    {
        CastleApplication app = (CastleApplication)FormatterServices.GetUninitializedObject(typeof(CastleApplication));
        app.Width = 1136;
        app.Height = 640;
        return app;
    }

    // The windows' manager, and the application as the loading leaves it, in the login state that
    // pops the windows up; the game camera's blur, which the windows turn on and off.
    public static void StartLoginState()
    {
        new UIWindowManager();
        LoginState state = new LoginState();
        state.OnCreate();
        s_savedApp = CastleApplication.Singleton;
        s_savedMatch3App = Match3Application.Singleton;
        s_savedBaseApp = BaseApplication.BaseSingleton;
        CastleApplication app = NewApp();
        AppSingleton.SetValue(null, app);
        Match3AppSingleton.SetValue(null, app);
        BaseAppSingleton.SetValue(null, app);
        typeof(BaseApplication).GetProperty("mCurGameState").SetValue(app, state);
        s_savedEffects = CameraEffectManager.Singleton;
        s_savedCamera = GlobalVars.cameraGame;
        EffectsSingleton.SetValue(null, null);
        GlobalVars.cameraGame = new GameObject("Camera");
        GlobalVars.cameraGame.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
        new CameraEffectManager();
    }

    public static void EndLoginState()
    {
        AppSingleton.SetValue(null, s_savedApp);
        Match3AppSingleton.SetValue(null, s_savedMatch3App);
        BaseAppSingleton.SetValue(null, s_savedBaseApp);
        EffectsSingleton.SetValue(null, s_savedEffects);
        GlobalVars.cameraGame = s_savedCamera;
        LoginState.Instance = null;
    }

    // The stage entered from the map as GameState.DoInitState starts it: the game area under the
    // windows' game anchor, the stage's tutorial picked, then the board made.
    public static GameLogic EnterStage(int stage)
    {
        Transform anchor = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        GameObject gameArea = (GameObject)Object.Instantiate(Resources.Load("StartObjects/GameArea"));
        gameArea.transform.parent = anchor;
        GameObject flyPanel = (GameObject)Object.Instantiate(Resources.Load("StartObjects/FlyPanel"));
        flyPanel.name = "FlyPanel";
        flyPanel.transform.parent = anchor;
        GlobalVars.CurStageNum = stage;
        GlobalVars.CurStageData = StageData.LoadStageData(stage);
        new StageState(gameArea);
        new GameLogic();
        FtueManager.Instance.InitFtue();
        FtueManager.Instance.LoadStageFtue(FtueType.Game);
        GameLogic.Singleton.Init();
        return GameLogic.Singleton;
    }

    // GameState's game area is set where the state is created (OnCreate loads it).
    private class StageState : GameState
    {
        public StageState(GameObject gameArea)
        {
            Instance = this;
            GameArea = gameArea;
        }
    }

    // What the starts above set, put back.
    public static void End()
    {
        DeleteSavedKeys();
        ResetSingletons();
        LocalUser.Current = new LocalUser();
        GameEnviroment.Instance = null;
        GlobalVars.Ads = null;
        MapGlobal.MainRole = null;
        MapGlobal.MapTerrain = null;
        CastleEnviroment.Instance = null;
        FrameLoop.Reset();
    }
}
