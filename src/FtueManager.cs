/*
 * Holds the new-player guide data, loaded from the "Ftue" config into a map keyed "stage_type". It
 * tracks which guide is current for the stage being played. The constructor installs the first
 * instance as Instance and starts loading. LoadStageFtue then picks the current guide, HasFtue
 * decides whether it should run, and FinishedFtue records its trigger stage as the saved
 * completion stage for its type. With GlobalVars.UseFTUE set, saved completion is ignored and
 * guides always show.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 新手引导
/// </summary>
public class FtueManager : BaseManager
{
    /// <summary>
    /// Drives InitFtue: NeedReload reads the config at once, Start reads it asynchronously, and any
    /// other value makes InitFtue do nothing.
    /// </summary>
    private LoadingProgress loadingProgress;

    private ConfigOperator m_config;

    private FtueProgress m_ftueProgress;

    /// <summary>
    /// 新手引导信息表
    /// </summary>
    public Dictionary<string, FtueProgress> FtueMap { get; set; }

    public static FtueManager Instance;

    public FtueProgress CurrentFtue { get { return m_ftueProgress; } }

    /// <summary>
    /// Only a constructor run while Instance is null becomes the singleton and loads data; later
    /// constructions leave Instance unchanged.
    /// </summary>
    public FtueManager()
    {
        if (Instance == null)
        {
            Instance = this;
            InitFtue();
        }
    }
    public override void Reload()
    {
        // Clearing Instance first lets the new object take over as Instance and load the map
        // again.
        Instance = null;
        new FtueManager();
    }

    /// <summary>
    /// 加载字典
    /// </summary>
    public bool InitFtue()
    {
        m_config = new ConfigOperator("Ftue");

        // In both branches below, a guide whose trigger stage is below the player's available
        // stage count is marked finished. For example, triggerStage 3 with 5 stages available
        // counts as done.
        if (loadingProgress == LoadingProgress.NeedReload)
        {
            FtueMap = m_config.ReadAs<Dictionary<string, FtueProgress>>();
            foreach (FtueProgress progress in FtueMap.Values)
            {
                if (progress.triggerStage < LocalUser.Current.StageAvailableCount)
                {
                    progress.finished = true;
                }
            }
            loadingProgress = LoadingProgress.Finished;
            return true;
        }
        else if (loadingProgress == LoadingProgress.Start)
        {
            loadingProgress = LoadingProgress.Loading;
            // FtueMap stays unset until this callback runs, and IsLoadingFinished reports true
            // only after it does.
            m_config.ReadAsyncAs<Dictionary<string, FtueProgress>>((obj) =>
                {
                    FtueMap = (Dictionary<string, FtueProgress>)obj;
                    foreach (FtueProgress progress in FtueMap.Values)
                    {
                        if (progress.triggerStage < LocalUser.Current.StageAvailableCount)
                        {
                            progress.finished = true;
                        }
                    }
                    loadingProgress = LoadingProgress.Finished; 
                });
            return true;
        }

        return false;
    }

    public static void SetNeedReload()
    {
        Instance.loadingProgress = LoadingProgress.NeedReload;
    }

    public static bool IsNeedReload()
    {
        return Instance.loadingProgress == LoadingProgress.NeedReload;
    }

    public static bool IsLoadingFinished()
    {
        return Instance != null ? Instance.loadingProgress == LoadingProgress.Finished : false;
    }

    public bool CurrentIs(FtueType type)
    {
        return CurrentFtue != null && CurrentFtue.ftueType == type;
    }

    /// <summary>
    /// 完成当前新手引导
    /// </summary>
    public void FinishedFtue()
    {
        if (CurrentFtue != null)
        {
            CurrentFtue.finished = true;
            SetFtueFinishedStage(CurrentFtue.ftueType, CurrentFtue.triggerStage);
        }
    }

    /// <summary>
    /// 设置引导完成状态 state阶段
    /// </summary>
    public void SetFtueFinishedStage(FtueType type, int state)
    {
        // Saved under "FtueType_" plus the type's integer, so each type keeps one stage value and
        // a later save overwrites it.
        DB.SetInt("FtueType_" + type.ToInt(), state);
    }


    public void ClearFtue()
    {
        m_ftueProgress = null;
    }

    /// <summary>
    /// 更加新手引导类型取引导状态
    /// </summary>
    public int GetFtueFinishedStage(FtueType type)
    {
        if (GlobalVars.UseFTUE)
        {
            // In guide-testing mode every type reads as never completed, so LoadStageFtue does not
            // drop any guide.
            return 0;
        }

        if (DB.HasKey("FtueType_" + type.ToInt()))
            return DB.GetInt("FtueType_" + type.ToInt());

        return 0;
    }

    /// <summary>
    /// 是否有新手引导
    /// </summary>
    public bool HasFtue()
    {
        if (CurrentFtue == null)
        {
            return false;
        }

        if (GlobalVars.UseFTUE)
        {
            return true;
        }

        if (CurrentFtue.finished)
        {
            return false;
        }

        // A guide flagged checkNet runs only in offline mode or after a successful cloud login;
        // others run whenever unfinished.
        return !CurrentFtue.checkNet ||
                GameEnviroment.Instance.OffLineMode ||
                CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess;
    }

    public bool StageHasFtueData(int stage, FtueType type)
    {
        return GetFtueData(stage, type) != null;
    }

    /// <summary>
    /// 加载新手引导信息
    /// </summary>
    public void LoadStageFtue(FtueType type)
    {
        // In guide-testing mode the current guide is always looked up again, even if it is the
        // same type and still unfinished.
        if (GlobalVars.UseFTUE)
        {
            m_ftueProgress = null;
        }

        // An unfinished guide of the same type is kept; otherwise the guide for the current stage
        // and type is fetched, possibly null.
        if (m_ftueProgress == null || m_ftueProgress.finished || m_ftueProgress.ftueType != type)
        {
            m_ftueProgress = GetFtueData(GlobalVars.CurStageNum, type);
        }

        if (GlobalVars.UseFTUE)
        {
            return;
        }

        //已完成的引导 返回NULL
        if ((m_ftueProgress != null) && GetFtueFinishedStage(type) >= m_ftueProgress.triggerStage)
        {
            m_ftueProgress = null;
        }
    }

    /// <summary>
    /// FtueMap must already be loaded. The key joins stage and type integer, so stage 12 with type
    /// 3 looks up "12_3".
    /// </summary>
    private FtueProgress GetFtueData(int stage, FtueType type)
    {
        if (FtueMap.ContainsKey(stage + "_" + type.ToInt()))
        {
            return FtueMap[stage + "_" + type.ToInt()];
        }

        return null;
    }

    /// <summary>
    /// 点击事件后的一系列操作
    /// </summary>
    public void OnPress(string uiwindowname)
    {
        // The window name is not used; every press goes to the guide window's handler.
        UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().OnFtuePress();
    }

    /// <summary>
    /// Moves the guide window's root under the CenterAnchor of either the UI root or the game-area
    /// root. It then resets the window's scale to 1 and its local position to zero so it sits
    /// centred under the new anchor. MarkParentAsChanged lets NGUI widgets pick up their new panel.
    /// </summary>
    public void ChangeUIParent(bool toNgui = false)
    {
        UIFTUENew ftueUIWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
        Transform parent = null;
        if (toNgui)
        {
            parent = GameObject.Find("NGUIRootUI").transform.FindComponent<Transform>("CenterAnchor");
            ftueUIWindow.mUIObject.transform.parent = parent;
            NGUITools.MarkParentAsChanged(ftueUIWindow.mUIObject);
        }
        else
        {
            parent = GameObject.Find("NGUIRootGameArea").transform.FindComponent<Transform>("CenterAnchor");
            ftueUIWindow.mUIObject.transform.parent = parent;
            NGUITools.MarkParentAsChanged(ftueUIWindow.mUIObject);
        }

        ftueUIWindow.mUIObject.transform.localScale = new Vector3(1, 1, 1);
        ftueUIWindow.mUIObject.transform.localPosition = Vector3.zero;
    }
}
