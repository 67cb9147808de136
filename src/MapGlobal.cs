/*
 * Holds the map scene's shared state in static fields and sets it up. Awake registers the
 * instance, and Start calls Init, which finds the camera, map, sorting panel, upgrade prefab and
 * drag control and restores the saved zoom and terrain offset. Init then places the main role
 * through InitMainRole and the cat through CheckCat, publishing both to PlayMaker global
 * variables. UnloadMap saves zoom and offset back into statics before the scene unloads, so the
 * next Init restores the view. Update ticks resource loading and feedback, moves the blur strength
 * up or down, and spawns the patrol manager after the terrain layer reports loaded.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TiledMap;
using UnityStandardAssets.ImageEffects;

public class MapGlobal : MonoBehaviour
{
    /// <summary>
    /// Set false after the first InitMainRole, so the start position is chosen only once per run;
    /// later loads skip that setup.
    /// </summary>
    public static bool firstInGame = true;
    public static bool MapEnable = false;
    /// <summary>
    /// NonSerialized keeps this runtime flag out of the inspector; TerrainLayerLoadFinished sets it
    /// and UpdateByProject consumes it.
    /// </summary>
    [System.NonSerialized]
    public bool LoadPartrol = false;
    [System.NonSerialized]
    public bool VisibleOptimize = false;

    public static MainRoleController MainRole;
    public static CatController Cat;
    //预加载的pc模型
    private static GameObject preloadMainRoleObject;

    //预加载的idle状态机
    private static GameObject idleFsmPrefab;

    public static Camera MapCamera;
    public static Transform MapTerrain;
    public static MapDrag MapDrag;
    public static Map MainMap;
    public static TerrainLayer TerrainLayer;
    public static BuildingUpgrade BuildingUpgrade;
    public static Transform renderTargetParent;

    private static PlayMakerFSM patrolManager;

    /// <summary>
    /// Saved by UnloadMap and reapplied to the terrain's local position in Init, so the view
    /// returns to where it was left.
    /// </summary>
    private static Vector3 lastCameraPos = Vector3.zero;
    /// <summary>
    /// The same round trip for the drag zoom, starting at 0.7 on the first load.
    /// </summary>
    public static float lastMapZoom = 0.7f;
    private static Blur blurEffect;

    /// <summary>
    /// Scene name used by Load, LoadLastScene, UnloadMap and Init's lookup of the map child; it
    /// defaults to "Map".
    /// </summary>
    private static string currentScene = "Map";

    private static MapBlur mapBlur;

    public static MapGlobal Instance;

    [HideInInspector]
    public int current3DRoleIndex;

    /// <summary>
    /// 会在载入关卡之前预加载的主角模型
    /// </summary>
    public static void PreloadMainRole()
    {
        preloadMainRoleObject = Resources.Load<GameObject>("Map/Role/MainRole");
        idleFsmPrefab = Resources.Load<GameObject>("Map/FSM/FSMMainRoleIdle");
    }

    /// <summary>
    /// 会在载入关卡后执行的初始化
    /// </summary>
    public static void InitMainRole()
    {
        GameObject mapRoot = GameObject.FindGameObjectWithTag("MapRoot");
        Transform terrainTrans = mapRoot.transform.Find("MapTerrain");

        // If PreloadMainRole has not run, the prefab is loaded here; after either branch the field
        // refers to the spawned instance, so a later call clones that instance, or reloads the
        // prefab if the instance was destroyed.
        if (preloadMainRoleObject == null)
        {
            preloadMainRoleObject = GameObject.Instantiate(Resources.Load<GameObject>("Map/Role/MainRole")) as GameObject;
        }
        else
        {
            preloadMainRoleObject = GameObject.Instantiate(preloadMainRoleObject) as GameObject;
        }

        preloadMainRoleObject.transform.parent = terrainTrans.transform;
        preloadMainRoleObject.transform.localScale = Vector3.one;
        // The controller sits on the first child of the spawned root, not on the root itself.
        MainRole = preloadMainRoleObject.transform.GetChild(0).GetComponent<MainRoleController>();

        if(firstInGame)
        {
            int chapter = SingletonClass<CastleMissionManager>.Singleton.GetCurChapterAvailable();
            // Chapter 1 before the configured inside-mission progress starts outside; otherwise
            // the position comes from the per-chapter table, so chapter 3 reads index 2.
            if (chapter == 1 && SingletonClass<CastleMissionManager>.Singleton.MajorProgress < CustomConfig.MainRoleInsideMission)
            {
                MainRole.pos = CustomConfig.MainRoleInitPositionOutSide;
            }
            else
            {
                MainRole.pos = CustomConfig.MainRoleInitPosition[chapter - 1];
            }
            MainRole.cameraFocusOnce = true; // 执行一次朝向并跟踪摄像机
            firstInGame = false;
        }

        // 设置FSM变量
        FsmGameObject mainRoleFsmVar = PlayMakerGlobals.Instance.Variables.FindFsmGameObject("MainRole");
        mainRoleFsmVar.Value = MainRole.gameObject;

        CheckCat();

        // A preloaded idle FSM prefab replaces the one the role already carries.
        if (idleFsmPrefab != null)
        {
            MainRole.idleFsmPrefab = idleFsmPrefab;
        }
    }

    /// <summary>
    /// Clears the idle FSM flags and snaps both characters to idle; the cat is also hidden, and
    /// NotifyStoryFinish shows it again.
    /// </summary>
    public static void SetRoleIdle()
    {
        if (MainRole != null)
        {
            MainRole.IdleFsmEnable = false;
            MainRole.SetIdleFast();
        }

        if (Cat != null)
        {
            Cat.IdleFsmEnable = false;
            Cat.SetActive(false);
            Cat.SetIdleFast();
        }
    }

	public static void SetStoryFsmVar(GameObject fsmObject)
	{
		// Expects the object to carry a PlayMakerFSM; variables the FSM does not declare are
		// skipped.
		PlayMakerFSM fsm = fsmObject.GetComponent<PlayMakerFSM>();

		// 设置FSM变量
		FsmGameObject mainRoleFsmVar = fsm.FsmVariables.FindFsmGameObject("MainRole");

        if (mainRoleFsmVar != null)
            mainRoleFsmVar.Value = MainRole.gameObject;

		FsmGameObject mapRootFsmVar = fsm.FsmVariables.FindFsmGameObject("MapRoot");

        if (mapRootFsmVar != null)
            mapRootFsmVar.Value = MapTerrain.gameObject;
	}

	/// <summary>
	/// Runs after a story. It restores idle behaviour and camera freedom and creates the cat if
	/// progress now allows it. Unless the speed-up window handles the pop-up, it then shows the
	/// chapter-end reward for a chapter's last mission, or reopens the mission window in chapter 1
	/// or during fast story.
	/// </summary>
	public static void NotifyStoryFinish()
	{
        SingletonClass<RoleLog>.Singleton.AddLog("FsmStoryFinish IdleFsmEnable true");
		MainRole.IdleFsmEnable = true;
        MainRole.cameraFocus = false;
        if (Cat == null)
        {
            CheckCat();
        }
        else
        {
            Cat.SetActive(true);
            Cat.IdleFsmEnable = true;
        }

        if(!UIBuildingUncount.IsPopStoryFinish())
        {
            CastleMissionManager mgr = SingletonClass<CastleMissionManager>.Singleton;
            StoryManager story = SingletonClass<StoryManager>.Singleton;
            // The range check guards the reward table: chapter 1 reads ChapterRewards[0], and a
            // chapter beyond the table's length shows no reward.
            if (mgr.IsChapterLastMission(story.CurrentChapter, story.CurrentId) && story.CurrentChapter - 1 >= 0 && story.CurrentChapter - 1 < CustomConfig.ChapterRewards.Length)
            {
                UIGetReward.Show(string.Format("TheEndOfToday-{0}", Localization.language), CustomConfig.ChapterRewards[story.CurrentChapter - 1]);
            }
            else if (mgr.CurrentChapter == 1 || story.FastStory)
            {
                CastleApplication.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
            }
        }
	}

    /// <summary>
    /// 检查创建小猫咪
    /// </summary>
    public static void CheckCat()
    {
        // CatMissionProgress holds the chapter at index 0 and the major progress at index 1 from
        // which the cat appears.
        int curChapter = SingletonClass<CastleMissionManager>.Singleton.CurrentChapter;
        int curMajorProgress = SingletonClass<CastleMissionManager>.Singleton.MajorProgress;
        int catChapter = CustomConfig.CatMissionProgress[0];
        int catMajorProgress = CustomConfig.CatMissionProgress[1];

        if (Cat == null)
        {
            // 进度大于屠宰场进度，创建小猫咪
            if (curChapter > catChapter || ((curChapter == catChapter) && (curMajorProgress >= catMajorProgress)))
            {
                var catObject = GameObject.Instantiate(Resources.Load<GameObject>("Map/Role/Cat")) as GameObject;
                catObject.transform.parent = MapTerrain.transform;
                catObject.transform.localScale = Vector3.one;
                Cat = catObject.GetComponent<CatController>();
                // Only at exactly the threshold mission does the cat start at its fixed spot; past
                // it, the cat takes a random position.
                if (SingletonClass<CastleMissionManager>.Singleton.CurrentChapter == CustomConfig.CatMissionProgress[0]
                    && SingletonClass<CastleMissionManager>.Singleton.MajorProgress == CustomConfig.CatMissionProgress[1])
                {
                    Cat.pos = CustomConfig.CatInitPosition[0];
                }
                else
                {
                    Cat.RandPos();
                }
                Cat.IdleFsmEnable = true;
            }
        }

        // Runs whether the cat was just made or already existed, so each call refreshes the global
        // FSM variable.
        if (Cat != null)
        {
            // 设置FSM变量
            FsmGameObject catFsmVar = PlayMakerGlobals.Instance.Variables.FindFsmGameObject("Cat");
            catFsmVar.Value = Cat.gameObject;
        }
    }

    public static void MapResLoadFinished()
    {
        TerrainLayer.NofityMapResLoadFinish();
    }

    public static void TerrainLayerLoadFinished()
    {
        Instance.LoadPartrol = true;
    }

    /// <summary>
    /// Called from Update, so the patrol prefab spawns on a frame after the terrain layer's
    /// callback; the flag is cleared even if the prefab is missing.
    /// </summary>
    private void UpdateByProject()
    {
        if (LoadPartrol)
        {
            GameObject prefab = Resources.Load<GameObject>("Map/FSM/PatrolManager");
            if (prefab != null)
            {
                prefab = GameObject.Instantiate(prefab) as GameObject;
                patrolManager = prefab.GetComponent<PlayMakerFSM>();
            }
            LoadPartrol = false;
        }
    }

    public static void RefreshPatrolParam()
    {
        if (MainRole != null)
        {
            MainRole.RefreshPatrolParam();
        }

        if (Cat != null)
        {
            Cat.RefreshPatrolParam();
        }
    }

    public static void PrepareFeedback()
    {
        MainRole.DestroyAllItems();
        MainRole.StopIfMoving();
        global::HutongGames.PlayMaker.Actions.RoleDialog.SetDialogVisible(MainRole.dialogTrans, false);
    }

    /// <summary>
    /// Copies the feedback's destination, look-at point and depth change into the FSM, plus the
    /// main role's animator object; variables the FSM lacks are left alone.
    /// </summary>
    public static void InitFeedbackFsmVar(FeedbackManager.Feedback fb, PlayMakerFSM fsm)
    {
        FsmVector2 destination = fsm.FsmVariables.FindFsmVector2("Destination");

        if (destination != null)
            destination.Value = fb.moveDestination;

        FsmVector2 lookAt = fsm.FsmVariables.FindFsmVector2("LookAt");

        if (lookAt != null)
            lookAt.Value = fb.lookAt;

        FsmInt depthChange = fsm.FsmVariables.FindFsmInt("DepthChange");

        if (depthChange != null)
            depthChange.Value = fb.depthChange;

        FsmGameObject mainRoleAnimator = fsm.FsmVariables.FindFsmGameObject("MainRoleAnimator");

        if (mainRoleAnimator != null)
            mainRoleAnimator.Value = MainRole.m_animator.gameObject;
    }
    void Awake()
    {
        Instance = this;
        // Blur state belongs to the instance and starts off on each map load, while blurEffect
        // itself is looked up again in Init.
        isBlur = false;
        curBlur = 0f;
        var go = GameObject.FindGameObjectWithTag("MapRoot");
        renderTargetParent = go.transform.Find("RenderTargetParent");
    }

    void OnDestroy()
    {
        blurEffect = null;
        Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        Util.PlayMusic("MapMusic");
        var mgr = SingletonClass<BuildingManager>.Singleton;
        Init();
        SingletonClass<MapMaskManager>.Singleton.Update();
    }

    public void Init()
    {
        GameObject mapRoot = GameObject.FindGameObjectWithTag("MapRoot");
        Transform terrainTrans = mapRoot.transform.Find("MapTerrain");

        MapCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        // On devices flagged by the application, the camera takes the application's adjusted
        // viewport rect.
        if (CastleApplication.Singleton.isIphoneX)
        {
            MapCamera.rect = CastleApplication.Singleton.cameraRect;
        }

        mapBlur = MapCamera.GetComponent<MapBlur>();
        // The map blur component follows the experimental effects setting; Blur turns it off while
        // the full blur is shown.
        mapBlur.enabled = CastleEnviroment.Instance.ExperimentalEffect;

        blurEffect = MapCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
        MainMap = terrainTrans.transform.Find(currentScene).GetComponent<TiledMap.Map>();
        SingletonClass<MapObjectSort>.Singleton.SortedPanel = terrainTrans.FindChild<TiledMap.SortedPanel>("SortedPanel");
        SingletonClass<MapObjectSort>.Singleton.Init();
        MapEnable = true;

        MapTerrain = terrainTrans;

        GameObject upgrade = Util.LoadPrefabAtParent("Map/Prefab/BuildingUpgrade", terrainTrans);
        upgrade.SetActive(false);
        BuildingUpgrade = upgrade.GetComponent<BuildingUpgrade>();

        MapDrag = terrainTrans.GetComponent<MapDrag>();
        // Restores the zoom and offset saved by the last UnloadMap; on the first load they are 0.7
        // and the origin.
        MapDrag.zoom = lastMapZoom;

        terrainTrans.transform.localPosition = lastCameraPos;

        InitMainRole();
    }

    public static void Load(string scene)
    {
        currentScene = scene;
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }

    public static void LoadLastScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(currentScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }

    /// <summary>
    /// Destroys the current idle FSM and the patrol manager, clears random feedback, and records
    /// zoom and terrain offset before the async unload of currentScene starts.
    /// </summary>
    public static AsyncOperation UnloadMap()
    {
        DestroyIdleFsm();

		SingletonClass<FeedbackManager>.Singleton.ClearRandomFeedback();
        if (patrolManager != null)
        {
            Destroy(patrolManager.gameObject);
        }

        var go = GameObject.FindGameObjectWithTag("MapRoot");
        Transform terrainTrans = go.transform.Find("MapTerrain");
        MapDrag drag = terrainTrans.GetComponent<MapDrag>();
        // Read before unloading, because the terrain is destroyed with the scene.
        lastMapZoom = drag.zoom;
        lastCameraPos = terrainTrans.transform.localPosition;

        SingletonClass<MapResLoading>.Singleton.Clear();
        return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(currentScene);
    }

    /// <summary>
    /// 设置动态视角需要启用的触屏特性
    /// </summary>
    public static void SetMapTouchParam()
    {
        HedgehogTeam.EasyTouch.EasyTouch.SetEnableUIDetection(true);
        HedgehogTeam.EasyTouch.EasyTouch.SetEnable2FingersGesture(true);
        HedgehogTeam.EasyTouch.EasyTouch.SetLongTapTime(1.0f);
    }

    /// <summary>
    /// 设置主界面需要关掉的触屏特性
    /// </summary>
    public static void DisableMapTouchParam()
    {
        HedgehogTeam.EasyTouch.EasyTouch.SetEnableUIDetection(false);
        HedgehogTeam.EasyTouch.EasyTouch.SetEnable2FingersGesture(false);
    }

    void Update()
    {
        SingletonClass<MapResLoading>.Singleton.Update();
		SingletonClass<FeedbackManager>.Singleton.Update();

        // Blur ramps up at 10 units per second, with iterations following the whole part of
        // curBlur. Once curBlur reaches 3 it stops growing: iterations stay at 3 and spread is
        // (curBlur-2)/4, so stopping at 3.1 gives 0.275.
        if (isBlur)
        {
            if (curBlur >= 3)
            {
                blurEffect.blurSpread = (curBlur-2) / 4;
                blurEffect.iterations = 3;
            }
            else
            {
                curBlur += Time.deltaTime*10;
                blurEffect.iterations = (int)curBlur;
            }
        }
        
        // Ramping down, iterations fall with curBlur, and the effect is disabled once curBlur
        // drops to zero or below.
        if(!isBlur)
        {
            if (blurEffect.enabled)
            {
                if (curBlur <= 0f)
                {
                    blurEffect.enabled = false;
                }
                else
                {
                    curBlur -= Time.deltaTime*10;
                    blurEffect.iterations = (int)curBlur;

                }
                  
            }
        }

        UpdateByProject();
    }

    /// <summary>
    /// Destroys the object held in the global CurrentIdle variable and clears the reference, so a
    /// later call does nothing.
    /// </summary>
    public static void DestroyIdleFsm()
    {
        FsmGameObject currentIdleFsm = PlayMakerGlobals.Instance.Variables.FindFsmGameObject("CurrentIdle");
        if (currentIdleFsm.Value != null)
        {
            Destroy(currentIdleFsm.Value);
            currentIdleFsm.Value = null;
        }
    }

    /// <summary>
    /// Also sets the camera effect manager's game-area blur, and with experimental effects on,
    /// switches the map blur off while blurring and back on afterwards.
    /// </summary>
    public static void Blur(bool b)
    {
        CameraEffectManager.Singleton.BlurGameArea(false, false, b);
        if (Instance != null)
            Instance.SetBlur(b);

        if (CastleEnviroment.Instance.ExperimentalEffect && mapBlur != null)
        {
            mapBlur.enabled = !b;
        }
    }

    private bool isBlur = false;
    private float curBlur = 0;

    /// <summary>
    /// Enabling restarts iterations at 0, so the ramp starts from no blur. Turning off from above 3
    /// sets curBlur to 3.5, so the ramp down lasts about 0.35 seconds.
    /// </summary>
    void SetBlur(bool b)
    {
        isBlur = b;
        if(b && !blurEffect.enabled)
        {
            blurEffect.enabled = true;
            blurEffect.iterations = 0;
        }

        if(curBlur > 3f && b==false)
        {
            curBlur = 3.5f;
        }
    }
}
