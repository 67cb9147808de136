/*
 * Starts and ends story sequences. Each is a prefab under Map/Story named from the chapter, the
 * mission id and a suffix. StartStory disables the map, hides the HUD, blocks feedbacks with a
 * placeholder, idles the role, instantiates the story FSM and copies FastStory into the PlayMaker
 * global of the same name. NotifyStoryFinish runs the stored callback, saves building, memory and
 * mission data and frees the feedback slot. DestroyCurrent destroys the story object without
 * running the callback or saving. The class also keeps the cat name in DB and LocalUser.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
public class StoryManager : SingletonClass<StoryManager>
{
    public int CurrentChapter = -1;
    public int CurrentId = -1;
    public bool saveBuildingData = false;

    public bool FastStory = false;
    private System.Action m_curCallback;

    public string CurrentStory;

    public StoryManager()
    {
        // LocalUser starts with the locally stored name, replacing what it held.
        m_catName = DB.GetString("CatName");
        LocalUser.Current.CatName = m_catName;
    }

    private string m_catName;
    public string CatName
    {
        set
        {
            this.m_catName = value;
            LocalUser.Current.CatName = m_catName;
            DB.SetString("CatName", m_catName);
        }
        get
        {
            return this.m_catName;
        }
    }

    /// <summary>
    /// The server name is adopted only while the local name is null or empty; a local name always
    /// wins.
    /// </summary>
    public void SyncDataFromServer()
    {
        if(string.IsNullOrEmpty(this.CatName))
        {
            this.CatName = LocalUser.Current.CatName;
        }
    }

    public bool StartStory(int chapter, int id, int step)
    {
        this.CurrentChapter = chapter;
        this.CurrentId = id;
        // For example, chapter 1, id 203 and step 2 give 1-2-3S2.
        string name = string.Format("{0}-{1}-{2}S{3}", chapter, id / 100, id % 100, step);
        return StartStory(name, null);
    }
    public bool StartStory(int chapter, int id, System.Action finishCallback)
    {
        this.CurrentChapter = chapter;
        this.CurrentId = id;
        string name = string.Format("{0}-{1}-{2}", chapter, id / 100, id % 100);
        return StartStory(name, finishCallback);
    }
    public bool TimedFinishStory(int chapter, int id, System.Action finishCallback)
    {
        this.CurrentChapter = chapter;
        this.CurrentId = id;
        string name = string.Format("{0}-{1}-{2}F", chapter, id / 100, id % 100);
        return StartStory(name, finishCallback);
    }
    public void SelectionStory(int chapter, int id, int selIndex)
    {
        this.CurrentChapter = chapter;
        this.CurrentId = id;
        // Answer stories use 1-based suffixes, so selIndex 0 loads the A1 variant.
        string name = string.Format("{0}-{1}-{2}A{3}", chapter, id / 100, id % 100, selIndex + 1);
        StartStory(name);
    }
    /// <summary>
    /// Returns false with nothing started when the prefab is missing; CurrentChapter and CurrentId
    /// that a caller has already set stay set.
    /// </summary>
    public bool StartStory(string name, System.Action finishCallback = null)
    {
        GameObject go = Resources.Load<GameObject>("Map/Story/" + name);
        
        if(go == null)
        {
            return false;
        }

        MapGlobal.MapEnable = false;

        SingletonClass<HudManager>.Instance.HideAllItem();
        // The running feedback is removed and a placeholder stops FeedbackManager from loading
        // another until NotifyStoryFinish frees the slot.
        SingletonClass<FeedbackManager>.Singleton.DestroyCurrent();
        SingletonClass<FeedbackManager>.Singleton.FillEmpty();
        MapGlobal.DestroyIdleFsm();
        MapGlobal.SetRoleIdle();

        this.CurrentStory = name;
        m_curFsm = UnityEngine.Object.Instantiate<GameObject>(go);
        MapGlobal.SetStoryFsmVar(m_curFsm);
        // Replaces any callback from an earlier story without running it.
        m_curCallback = finishCallback;

        HutongGames.PlayMaker.FsmBool f = PlayMakerGlobals.Instance.Variables.FindFsmBool("FastStory");
        f.Value = this.FastStory;

        return true;
    }

    public void NotifyStoryFinish()
    {
        // The callback runs before the saves and is then cleared, so a repeated notification does
        // not run it twice.
        if (m_curCallback != null)
            m_curCallback();
        m_curCallback = null;

        // Building data is saved only when a story step has set this flag, and the flag is reset
        // afterwards.
        if (saveBuildingData == true)
        {
            SingletonClass<BuildingManager>.Singleton.SaveData();
            saveBuildingData = false;
        }
        SingletonClass<MemoryMission>.Singleton.SaveData();
        SingletonClass<CastleMissionManager>.Singleton.SaveAndUpload();

        SingletonClass<FeedbackManager>.Singleton.DestroyCurrent();
        this.CurrentChapter = -1;
        this.CurrentId = -1;
        this.CurrentStory = string.Empty;
    }

    private GameObject m_curFsm;
    /// <summary>
    /// Discards the story without running the callback or saving, and resets the save flag so the
    /// next story starts clean.
    /// </summary>
    public void DestroyCurrent()
    {
        UnityEngine.Object.Destroy(m_curFsm);
        this.CurrentChapter = -1;
        this.CurrentId = -1;
        this.CurrentStory = string.Empty;
        m_curCallback = null;
        this.saveBuildingData = false;
    }

    public void PauseStory()
    {
        // Requires a started story, since m_curFsm is read directly.
        PlayMakerFSM f = m_curFsm.GetComponent<PlayMakerFSM>();
        f.enabled = false;
    }
}
