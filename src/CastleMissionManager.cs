/*
 * Tracks a player's progress through chapters of missions loaded from the "Mission" and
 * "MissionStep" config files. Missions in a chapter are grouped by major number (id / 100). The
 * group whose major equals the current major progress is the active one, and finishing every
 * mission in it advances to the next group or the next chapter. Progress is kept in DB keys and
 * mirrored into LocalUser fields, and SyncDataFromServer merges server copies into local state.
 * Missions with a cooldown pass through an unlocking list and then an unlocked list, which Update
 * moves between each frame, until FinishTimedMission completes them. RefreshCurrentMissions must
 * run after any state change to rebuild CurrentMissions and ChapterProgress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using GameAnalyticsSDK.Wrapper;

public class CastleMissionManager : SingletonClass<CastleMissionManager>
{
    /// <summary>
    /// One chapter's missions keyed by unique id, plus missionTree, which maps each major number to
    /// the ids in that group, and max, the highest major number in the chapter.
    /// </summary>
    public class Chapter
    {
        public int id;
        public Dictionary<int, Mission> missions = new Dictionary<int, Mission>();
        public Dictionary<int, List<int>> missionTree = new Dictionary<int, List<int>>();
        public int max;
    }
    public enum MissionType
    {
        Common = 0,
        Selection,
        Memory,
        Step
    }
    /// <summary>
    /// One config row; id is built by GetIdByData, prevMissions holds prerequisite ids (0 meaning
    /// none), and nextMissions is filled in reverse from other missions' prerequisites after
    /// loading.
    /// </summary>
    public class Mission
    {
        public int chapter;
        public string icon;
        public int id;
        public int[] prevMissions;
        public List<int> nextMissions = new List<int>();
        public MissionType type;
        public int star;
        public int cd;
        public int clearCDGold;
        public int step;
    }
    /// <summary>
    /// A cooldown in progress; startTime is wall-clock time for saving, and startTick is the same
    /// moment on the Environment.TickCount clock used for countdowns.
    /// </summary>
    public class UnlockingMission
    {
        public UnlockingMission(DateTime startTime)
        {
            this.startTime = startTime;
            TimeSpan ts = Util.Now() - startTime;
            // Back-dates the tick by the time already elapsed, so a mission started 30 s ago gets
            // startTick = TickCount - 30000 and its countdown carries on from there.
            this.startTick = Environment.TickCount - (int)(ts.TotalMilliseconds);
        }

        public int chapter;
        public int id;
        public DateTime startTime;
        public int startTick;
    }
    private List<Chapter> m_chapters = new List<Chapter>();
    private HashSet<int> m_finishedMissions = new HashSet<int>();
    /// <summary>
    /// Cooldown missions still counting down; Update moves entries to m_unlockedMissions once their
    /// cd has elapsed.
    /// </summary>
    private List<UnlockingMission> m_unlockingMissions = new List<UnlockingMission>();
    private List<UnlockingMission> m_unlockedMissions = new List<UnlockingMission>();

    /// <summary>
    /// Step-mission counters keyed by _MissionUniqueId(chapter, id), with each value being the
    /// number of steps executed so far.
    /// </summary>
    private Dictionary<int, int> m_stepMissions = new Dictionary<int, int>();

    public Mission[] CurrentMissions { get; private set; }
    public float ChapterProgress { get; private set; }

    private int m_majorProgress;
    public int MajorProgress { get { return m_majorProgress; } private set { } }

    private int m_currentChapter = 1;
    public int CurrentChapter { get { return m_currentChapter; } private set { } }

    public CastleMissionManager()
    {
        // Must run first, because the unlocking-data read and RefreshCurrentMissions both index
        // m_chapters.
        LoadMission();
        LocalUser.Current.CastleMissionProgress = DB.GetInt("ServerMissionProgress");
        LocalUser.Current.MemoryMissionFinished = DB.GetString("MemoryMissionFinished");
        m_currentChapter = DB.GetInt("CastleMissionChapter");
        // A stored 0 (missing key, or written by ClearData) is treated as the first chapter.
        if (m_currentChapter == 0)
            m_currentChapter = 1;
        m_majorProgress = DB.GetInt("CastleMissionMajorProgress");
        if (m_majorProgress == 0)
            m_majorProgress = 1;

        _ReadLoacalUnlockingMissionData();

        int[] finished = DB.GetIntArray("CastleMissionFinished");
        for (int i = 0; i < finished.Length; i++)
            m_finishedMissions.Add(finished[i]);

        int[] stepMissions = DB.GetIntArray("CastleMissionStep");
        // Stored as flat key/value pairs, and a trailing odd element is ignored.
        for (int i = 0; i < stepMissions.Length - 1; i += 2)
            m_stepMissions.Add(stepMissions[i], stepMissions[i + 1]);

        RefreshCurrentMissions();
    }

    public void ClearData()
    {
        // Zero values are written to DB and read back as 1 by the constructor.
        m_currentChapter = 0;
        m_majorProgress = 0;
        SingletonClass<MapMaskManager>.Singleton.Update();
        DB.SetInt("CastleMissionChapter", m_currentChapter);
        DB.SetInt("CastleMissionMajorProgress", m_majorProgress);
        DB.DeleteKey("MemoryMissionFinished");
        LocalUser.Current.MemoryMissionFinished = string.Empty;
        SingletonClass<MemoryMission>.Singleton.ReloadFinishedMission();

        // The set has just been cleared, so the empty-string branch is the one that runs.
        m_finishedMissions.Clear();
        if (m_finishedMissions.Count == 0)
            DB.SetString("CastleMissionFinished", string.Empty);
        else
            DB.SetIntArray("CastleMissionFinished", m_finishedMissions.ToArray());
    }

    public void SyncDataFromServer(ref bool isChanged)
    {
        // Server progress encodes chapter * 1000 + major, e.g. 2005 is chapter 2, major 5.
        int serverCurrentChapter = LocalUser.Current.CastleMissionProgress / 1000;
        int serverMajorProgress = LocalUser.Current.CastleMissionProgress % 1000;
        // A specific stored progress value together with at most 80 finished stages resets major
        // progress to 1 and sets a persistent DB flag, and the next block acts on that flag.
        if (LocalUser.Current.CastleMissionProgress == 3020 && LocalUser.Current.FinishedStageCount <= 80)
        {
            serverMajorProgress = 1;
            DB.SetInt("CastleMissionMajorProgress", 1);
            DB.SetInt("CastleMission_DataErrorBefore1.8", 1);
        }

        if (DB.HasKey("CastleMission_DataErrorBefore1.8"))
        {
            serverMajorProgress = 1;
            LocalUser.Current.CastleMissionProgress = 3001;
            CloudStore.Instance.CurrentUser["CastleMissionProgress"] = 3001;
        }

        // Server data replaces local progress only when it is strictly ahead, compared by chapter
        // first and then by major.
        if (m_currentChapter < serverCurrentChapter ||
           (m_currentChapter == serverCurrentChapter && m_majorProgress < serverMajorProgress))
        {
            isChanged = true;
            // Finished and cooldown lists belong to one chapter, so they are dropped only when the
            // chapter changes and kept when only the major advances.
            if (m_currentChapter < serverCurrentChapter)
            {
                m_finishedMissions.Clear();
                m_unlockingMissions.Clear();
                m_unlockedMissions.Clear();
            }
            m_currentChapter = serverCurrentChapter;
            SingletonClass<MapMaskManager>.Singleton.Update();
            m_majorProgress = serverMajorProgress;
            DB.SetInt("CastleMissionChapter", m_currentChapter);
            DB.SetInt("CastleMissionMajorProgress", m_majorProgress);

            DB.SetString("MemoryMissionFinished", LocalUser.Current.MemoryMissionFinished);
            SingletonClass<MemoryMission>.Singleton.ReloadFinishedMission();
        }
        else
        {
            // If local progress is equal or ahead, the locally stored memory-mission string wins
            // over the server's.
            LocalUser.Current.MemoryMissionFinished = DB.GetString("MemoryMissionFinished");
        }

        if (!string.IsNullOrEmpty(LocalUser.Current.CastleMissionUnlockingData))
        {
            _CombineServerLocalUnlockingMissionData(ref isChanged);
        }

        if (!string.IsNullOrEmpty(LocalUser.Current.CastleMissionFinished_Server))
        {
            _CombineServerMissionFinishedData(ref isChanged);
        }

        if (!string.IsNullOrEmpty(LocalUser.Current.CastleMissionStep_Server))
        {
            _CombineServerMissionStepData(ref isChanged);
        }

        // Rebuilds the active missions after all merges; this may advance major or chapter if the
        // merged finished set completes the group.
        RefreshCurrentMissions();
    }

    /// <summary>
    /// Builds m_chapters from config: one pass per file, then a pass that fills missionTree and
    /// nextMissions once every mission exists.
    /// </summary>
    private void LoadMission()
    {
        CapsConfig.LoadConfigFile(
            "Mission", 
            (values)=>{
                Mission m = new Mission();
                m.chapter = int.Parse(values[0]);
                m.icon = values[1];
                m.id = GetIdByData(values[2]);
                var prevString = values[3].Split('|');
                m.prevMissions = new int[prevString.Length];
                for (int j = 0; j < prevString.Length; j++)
                    m.prevMissions[j] = GetIdByData(prevString[j]);
                m.type = (MissionType)int.Parse(values[4]);
                m.star = int.Parse(values[5]);
                m.cd = int.Parse(values[6]);
                if (values.Length > 7)
                    m.clearCDGold = int.Parse(values[7]);
                // Chapters are created on demand up to the row's chapter number, so index chapter
                // - 1 is valid.
                while (m_chapters.Count < m.chapter)
                    m_chapters.Add(new Chapter());
                // Dictionary.Add throws if a chapter's config holds the same id twice.
                m_chapters[m.chapter - 1].missions.Add(m.id, m);
                if (m_chapters[m.chapter - 1].max < m.id / 100)
                    m_chapters[m.chapter - 1].max = m.id / 100;
            }
            , null);
        
        CapsConfig.LoadConfigFile(
            "MissionStep",
            (values) =>
            {
                var chapter = int.Parse(values[0]);
                var uniqueId = GetIdByData(values[1]);
                var stepNum = int.Parse(values[2]);
                // The chapter and mission must already have been loaded from "Mission", or the
                // indexers throw.
                m_chapters[chapter-1].missions[uniqueId].step = stepNum;
            }
            , null);
        for (int i = 0; i < m_chapters.Count; i++)
        {
            Chapter c = m_chapters[i];
            var missions = c.missions.Values;
            foreach (Mission m in missions)
            {
                int major = m.id / 100;
                if (!c.missionTree.ContainsKey(major))
                    c.missionTree.Add(major, new List<int>());
                c.missionTree[major].Add(m.id);
                for (int j = 0; j < m.prevMissions.Length; j++)
                {
                    int prevUniqueId = m.prevMissions[j];
                    // A prerequisite of 0 means none, which GetIdByData returns for malformed
                    // entries; nonzero ids must exist in the same chapter.
                    if (prevUniqueId != 0)
                        m_chapters[i].missions[prevUniqueId].nextMissions.Add(m.id);
                }
            }
        }
    }

    /// <summary>
    /// Restores saved cooldowns and keeps only those in the current chapter and major group, sorted
    /// by whether their cd has already passed.
    /// </summary>
    private void _ReadLoacalUnlockingMissionData()
    {
        var dataStr = DB.GetString("CastleMissionUnlockingData");
        var localUnlockingMissions = _AnalyseUnlockingMissionData(dataStr);

        DateTime now = Util.Now();
        for (int i = 0; i < localUnlockingMissions.Count; i++)
        {
            UnlockingMission m = localUnlockingMissions[i];
            DateTime usableTime = m.startTime.AddSeconds(m_chapters[m.chapter - 1].missions[m.id].cd);
            if (m.chapter != m_currentChapter || m.id / 100 != m_majorProgress)
                continue;
            if ((usableTime - now).TotalSeconds > 0)
                m_unlockingMissions.Add(m);
            else
                m_unlockedMissions.Add(m);
        }
    }

    /// <summary>
    /// Adds server cooldown entries whose id is not already held locally, then rewrites the
    /// LocalUser string with the merged set.
    /// </summary>
    private void _CombineServerLocalUnlockingMissionData(ref bool isChanged)
    {
        HashSet<int> missionIdBag = new HashSet<int>();

        int i = 0;
        for (; i < m_unlockingMissions.Count; i++)
            missionIdBag.Add(m_unlockingMissions[i].id);

        for (i = 0; i < m_unlockedMissions.Count; i++)
            missionIdBag.Add(m_unlockedMissions[i].id);

        var localUnlockingMission = _AnalyseUnlockingMissionData(LocalUser.Current.CastleMissionUnlockingData);

        DateTime now = Util.Now();
        for (i = 0; i < localUnlockingMission.Count; i++)
        {
            UnlockingMission m = localUnlockingMission[i];
            // Entries from another chapter or major group are skipped, as on local load.
            if (m.chapter != m_currentChapter || m.id / 100 != m_majorProgress)
                continue;
            if (missionIdBag.Contains(m.id))
                continue;
            DateTime usableTime = m.startTime.AddSeconds(m_chapters[m.chapter - 1].missions[m.id].cd);
            if ((usableTime - now).TotalSeconds > 0)
            {
                isChanged = true;
                m_unlockingMissions.Add(m);
            }
            else
            {
                isChanged = true;
                m_unlockedMissions.Add(m);
            }
        }

        // Every non-empty case is rewritten, so the string the server keeps reflects the union.
        if (localUnlockingMission.Count > 0 || m_unlockingMissions.Count > 0 || m_unlockedMissions.Count > 0)
            LocalUser.Current.CastleMissionUnlockingData = _GetUnlockingMissionDataString();                                
    }

    /// <summary>
    /// Adds server-side finished ids belonging to the current major group only; ids from other
    /// groups are ignored.
    /// </summary>
    private void _CombineServerMissionFinishedData(ref bool isChanged)
    {
        int[] missions = Util.StringToIntArray(LocalUser.Current.CastleMissionFinished_Server);
        bool combine = false;
        for (int i = 0; missions != null && i < missions.Length; i++)
        {
            int missionId = missions[i];
            if (missionId / 100 != m_majorProgress)
                continue;
            if (m_finishedMissions.Contains(missionId))
                continue;            
            m_finishedMissions.Add(missionId);
            isChanged = true;
            combine = true;
        }

        // DB is written only when something new was added.
        if (combine)
        {
            if (m_finishedMissions.Count == 0)
                DB.SetString("CastleMissionFinished", string.Empty);
            else
                DB.SetIntArray("CastleMissionFinished", m_finishedMissions.ToArray());
        }

        if (missions.Length > 0 || m_finishedMissions.Count > 0)
            LocalUser.Current.CastleMissionFinished_Server = Util.IntArrayToString(m_finishedMissions.ToArray());
    }
    /// <summary>
    /// Merges server step counters pair by pair, keeping the larger count for each key.
    /// </summary>
    private void _CombineServerMissionStepData(ref bool isChanged)
    {
        int[] missions = Util.StringToIntArray(LocalUser.Current.CastleMissionStep_Server);
        for (int i = 0; i < missions.Length - 1; i += 2)
        {
            int chapter = missions[i];
            int id = missions[i + 1];
            if (m_stepMissions.ContainsKey(chapter))
            {
                if (m_stepMissions[chapter] < id)
                {
                    m_stepMissions[chapter] = id;
                    isChanged = true;
                }
            }
            else
            {
                isChanged = true;
                m_stepMissions.Add(chapter, id);
            }
        }


        // isChanged may already be true from earlier merges in the same sync, in which case the
        // counters are saved even if nothing changed here.
        if (isChanged)
        {
            if (m_stepMissions.Count == 0)
                DB.SetString("CastleMissionStep", string.Empty);
            else
                DB.SetIntArray("CastleMissionStep", _StepMissionToArray());
        }
    }

    /// <summary>
    /// Format is "chapter,id,time" records separated by '|'; the time is parsed with the invariant
    /// culture, matching how _GetUnlockingMissionDataString writes it.
    /// </summary>
    private List<UnlockingMission> _AnalyseUnlockingMissionData(string dataStr)
    {
        // Returns an empty list for null or empty input; a record with fewer than three fields or
        // a bad number throws.
        List<UnlockingMission> missions = new List<UnlockingMission>();
        if (!string.IsNullOrEmpty(dataStr))
        {
            string[] data = dataStr.Split('|');
            for (int i = 0; i < data.Length; i++)
            {
                string[] chapterMissionAndTime = data[i].Split(',');
                DateTime time = DateTime.Parse(chapterMissionAndTime[2], System.Globalization.CultureInfo.InvariantCulture);
                UnlockingMission um = new UnlockingMission(time);
                um.chapter = int.Parse(chapterMissionAndTime[0]);
                um.id = int.Parse(chapterMissionAndTime[1]);
                missions.Add(um);
            }
        }
        return missions;
    }

    /// <summary>
    /// Packs a two-number config value into one id, e.g. [3, 5] gives 305 (major group 3); any
    /// other count of numbers gives 0.
    /// </summary>
    public static int GetIdByData(string value)
    {
        int[] r = CapsConfig.ParseStringToIntArray(value);
        if (r.Length != 2)
            return 0;
        else
            return r[0] * 100 + r[1];
    }

    /// <summary>
    /// Spends the mission's stars and advances its step counter by one, starting the story for that
    /// step; it returns true only on the call whose count reaches m.step.
    /// </summary>
    public bool ExecuteStepMission(int chapter, int id)
    {
        for (int i = 0; i < CurrentMissions.Length; i++)
        {
            if (CurrentMissions[i].chapter == chapter && CurrentMissions[i].id == id)
            {
                Mission m = CurrentMissions[i];
                if (SingletonClass<UserData>.Singleton.Star >= m.star)
                {
                    SingletonClass<UserData>.Singleton.Star -= m.star;
                    SingletonClass<HudManager>.Instance.RefreshMenu();
                    int uniqueMissionCode = _MissionUniqueId(chapter, id);
                    if (!m_stepMissions.ContainsKey(uniqueMissionCode))
                        m_stepMissions.Add(uniqueMissionCode, 1);
                    else
                        m_stepMissions[uniqueMissionCode]++;

                    SingletonClass<StoryManager>.Singleton.StartStory(m.chapter, m.id, m_stepMissions[uniqueMissionCode]);
                    // When the step count is reached, the mission finishes and its counter is
                    // removed, so a later count starts from 0.
                    if (m_stepMissions[uniqueMissionCode] >= m.step)
                    {
                        _FinishMission(id);
                        m_stepMissions.Remove(uniqueMissionCode);
                        return true;
                    }
                }
                
            }

        }
        return false;
    }

    /// <summary>
    /// Spends stars to finish an active mission and returns false if the mission is not current or
    /// stars are short.
    /// </summary>
    public bool FinishMission(int id, Action finishCallback = null)
    {
        if (CurrentMissions == null)
            return false;
        for (int i = 0; i < CurrentMissions.Length; i++)
        {
            if (CurrentMissions[i].id == id)
            {
                Mission m = CurrentMissions[i];
                if (SingletonClass<UserData>.Singleton.Star >= m.star)
                {
                    bool hadStory = false;
                    SingletonClass<UserData>.Singleton.Star -= m.star;
                    SingletonClass<HudManager>.Instance.RefreshMenu();
                    // A cooldown mission is not finished here; it is queued as unlocking and
                    // completed later by FinishTimedMission.
                    if (m.cd > 0)
                    {
                        UnlockingMission um = new UnlockingMission(Util.Now());
                        um.chapter = m_currentChapter;
                        um.id = id;
                        m_unlockingMissions.Add(um);
                    }
                    
                    if (SingletonClass<StoryManager>.Singleton.StartStory(m.chapter, m.id, () =>
                        {
                            if (finishCallback != null)
                                finishCallback();
                        }))
                            hadStory = true;
                   

                    if (m.cd <= 0)
                        _FinishMission(id);

                    // Uploads at once only when StartStory reported no story.
                    if (!hadStory)
                        SaveAndUpload();
                    return true;
                }
                else
                    return false;
            }
        }
        return false;
    }


    /// <summary>
    /// Marks a mission finished, rebuilds the active set and logs analytics events before and
    /// after.
    /// </summary>
    public void _FinishMission(int id)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent(string.Format("Mission:Finish{0}-{1}", m_currentChapter, id));

            if (CurrentMissions != null)
            {
                for (int i = 0; i < CurrentMissions.Length; i++)
                {
                    Mission curMission = CurrentMissions[i];
                    if (curMission.id == id && curMission.type == MissionType.Memory)
                        GA_Wrapper.AddDesignEvent(string.Format("Mission:MemoryFinish{0}-{1}", curMission.chapter, curMission.id));
                }
            }
        }

        // Added before refreshing so the group-complete check can see it.
        m_finishedMissions.Add(id);

        RefreshCurrentMissions();        
        MapGlobal.RefreshPatrolParam();

        if (GameEnviroment.Instance.EnableGA)
        {
            if (CurrentMissions != null)
            {
                for (int i = 0; i < CurrentMissions.Length; i++)
                {
                    Mission curMission = CurrentMissions[i];
                    if (curMission.type == MissionType.Memory)
                        GA_Wrapper.AddDesignEvent(string.Format("Mission:MemoryInvoke{0}-{1}", curMission.chapter, curMission.id));
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds CurrentMissions and ChapterProgress from m_currentChapter, m_majorProgress and
    /// m_finishedMissions, and advances major or chapter when the current group is complete.
    /// </summary>
    public void RefreshCurrentMissions()
    {
        // Past the last chapter there is nothing to play, so progress is pinned at 1.
        if (m_currentChapter > m_chapters.Count)
        {
            CurrentMissions = null;
            m_finishedMissions.Clear();
            ChapterProgress = 1;
            return;
        }

        Chapter c = m_chapters[m_currentChapter - 1];
        Dictionary<int, List<int>> missionTree = c.missionTree;
        if (!missionTree.ContainsKey(m_majorProgress))
        {
            CurrentMissions = null;
            m_finishedMissions.Clear();
            return;
        }
        List<int> currentMissionsIds = missionTree[m_majorProgress];
        bool isMissionGroupFinished = true;
        for (int i = 0; i < currentMissionsIds.Count; i++)
        {
            if (!m_finishedMissions.Contains(currentMissionsIds[i]))
            {
                isMissionGroupFinished = false;
                break;
            }
        }
        if (isMissionGroupFinished)
        {
            // Only finished ids from later groups are carried over; ids from the completed group
            // are dropped because IsMissionFinished treats lower majors as finished.
            HashSet<int> newMissionSet = new HashSet<int>();
            foreach (var missionId in m_finishedMissions)
            {
                if (missionId / 100 > m_majorProgress)
                    newMissionSet.Add(missionId);
            }
            m_majorProgress++;
            // Skips major numbers absent from the tree; for example, with groups 1, 2 and 4,
            // finishing group 2 moves to 4.
            while (m_majorProgress <= c.max && !missionTree.ContainsKey(m_majorProgress))
                m_majorProgress++;
            m_finishedMissions = newMissionSet;
        }

        if (m_majorProgress > c.max)
        {
            // NextChapter calls this method again for the new chapter, and SaveData then persists
            // the result.
            NextChapter();
            SaveData();
            return;
        }

        float totalMission = c.missions.Count;
        float finishedCnt = 0;
        // Counts every mission in lower groups plus finished ones in the current group; for
        // example, 10 missions, 3 in group 1 and 1 finished in group 2 gives 4/10 = 0.4.
        for (int i = 0; i < m_majorProgress; i++)
        {
            if (c.missionTree.ContainsKey(i))
                finishedCnt += c.missionTree[i].Count;
        }
        foreach(var missionUniqueId in m_finishedMissions)
        {
            int missionMaj = missionUniqueId / 100;
            if (missionMaj == m_majorProgress)
                finishedCnt++;
        }
        ChapterProgress = (finishedCnt / totalMission);

        if (!missionTree.ContainsKey(m_majorProgress))
        {
            CurrentMissions = null;
            return;
        }

        currentMissionsIds = missionTree[m_majorProgress];
        HashSet<int> missionSet = new HashSet<int>();
        for (int i = 0; i < currentMissionsIds.Count; i++)
        {
            int missionId = currentMissionsIds[i];
            // Active missions are those in the current group whose prerequisites are finished and
            // which are not finished themselves.
            if (IsMissionOpen(missionId) && !IsMissionFinished(missionId))
                missionSet.Add(missionId);
        }
        CurrentMissions = new Mission[missionSet.Count];
        int index = 0;
        foreach (var missionId in missionSet)
        {
            CurrentMissions[index] = m_chapters[m_currentChapter - 1].missions[missionId];
            index++;
        }
    }

    /// <summary>
    /// Walks nextMissions depth-first through finished missions and collects the first unfinished
    /// open ones into missionSet.
    /// </summary>
    private void FindNextOpenedMission(Mission m, HashSet<int> missionSet)
    {
        for (int i = 0; i < m.nextMissions.Count; i++)
        {
            int missionId = m.nextMissions[i];
            if (IsMissionFinished(missionId))
                FindNextOpenedMission(m_chapters[m_currentChapter - 1].missions[missionId], missionSet);
            else if (IsMissionOpen(missionId) && !missionSet.Contains(missionId))
                missionSet.Add(missionId);
        }
    }

    public bool IsMissionOpen(int id)
    {
        // Throws if id is not in the current chapter; prerequisites of 0 are skipped.
        var m = m_chapters[m_currentChapter - 1].missions[id];
        bool open = true;
        for (int i = 0; i < m.prevMissions.Length; i++)
        {
            if (m.prevMissions[i] != 0 && !IsMissionFinished(m.prevMissions[i]))
            {
                open = false;
                break;
            }
        }
        return open;
    }

    public bool IsMissionFinished(int id)
    {
        return IsMissionFinished(m_chapters[m_currentChapter - 1].missions[id]);
    }

    public bool IsMissionFinished(Mission m)
    {
        // Any mission from a lower group counts as finished even though its id is no longer in
        // m_finishedMissions.
        if (m.id / 100 < m_majorProgress)
            return true;
        if (m_finishedMissions.Contains(m.id))
            return true;
        return false;
    }

    public bool IsMissionUnlocking(int id)
    {
        for (int i = 0; i < m_unlockingMissions.Count; i++)
            if (m_unlockingMissions[i].id == id)
                return true;
        return false;
    }

    public bool IsMissionUnlocked(int id)
    {
        for (int i = 0; i < m_unlockedMissions.Count; i++)
            if (m_unlockedMissions[i].id == id)
                return true;
        return false;
    }

    /// <summary>
    /// Completes a cooldown mission, removes its first entry from both cooldown lists and returns
    /// whether a finishing story started.
    /// </summary>
    public bool FinishTimedMission(int id)
    {
        Mission m = m_chapters[m_currentChapter - 1].missions[id];
        _FinishMission(id);
        // remove from unlocking and unlocked items
        for (int i = 0; i < m_unlockingMissions.Count; i++)
        {
            if (m_unlockingMissions[i].id == id)
            {
                m_unlockingMissions.RemoveAt(i);
                break;
            }
        }
        for (int i = 0; i < m_unlockedMissions.Count; i++)
        {
            if (m_unlockedMissions[i].id == id)
            {
                m_unlockedMissions.RemoveAt(i);
                break;
            }
        }

        bool hadStory = false;
        // With a story, SaveAndUpload is handed to it as a callback; otherwise it runs at once.
        if (SingletonClass<StoryManager>.Singleton.TimedFinishStory(m.chapter, m.id, SaveAndUpload))
            hadStory = true;
        else 
            SaveAndUpload();
        return hadStory;
    }


    public void SaveData()
    {
        // Server progress only ever rises; for example, chapter 2 at major 5 becomes 2005 and is
        // skipped if the stored value is larger.
        int overAllProgress = m_currentChapter * 1000 + m_majorProgress;
        if (overAllProgress > LocalUser.Current.CastleMissionProgress)
        {
            LocalUser.Current.CastleMissionProgress = overAllProgress;
            DB.SetInt("ServerMissionProgress", overAllProgress);
        }
        SingletonClass<UserData>.Singleton.SaveData();

        DB.SetInt("CastleMissionMajorProgress", m_majorProgress);

        DB.SetInt("CastleMissionChapter", m_currentChapter);

        LocalUser.Current.CastleMissionUnlockingData = _GetUnlockingMissionDataString();
        DB.SetString("CastleMissionUnlockingData", LocalUser.Current.CastleMissionUnlockingData);

        var finishedMissions = m_finishedMissions.ToArray();
        LocalUser.Current.CastleMissionFinished_Server = Util.IntArrayToString(finishedMissions);
        if (m_finishedMissions.Count == 0)
            DB.SetString("CastleMissionFinished", string.Empty);
        else
            DB.SetIntArray("CastleMissionFinished", finishedMissions);

        SingletonClass<JungleManager>.Singleton.SaveData();

        if (m_stepMissions.Count > 0)
        {
            var stepMissions = _StepMissionToArray();
            DB.SetIntArray("CastleMissionStep", stepMissions);
            LocalUser.Current.CastleMissionStep_Server = Util.IntArrayToString(stepMissions);
        }
        else
        {
            DB.DeleteKey("CastleMissionStep");
            LocalUser.Current.CastleMissionStep_Server = string.Empty;
        }        
    }

    public void SaveAndUpload()
    {
        SingletonClass<UserData>.Singleton.UploadUserData();
    }

    private string _GetUnlockingMissionDataString()
    {
        // Writes "chapter,id,time" records joined by '|', with unlocking entries first and then
        // unlocked ones, and uses the invariant culture so _AnalyseUnlockingMissionData can parse
        // them back.
        if (m_unlockingMissions.Count == 0 && m_unlockedMissions.Count == 0)
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        bool firstDone = true;
        for (int i = 0; i < m_unlockingMissions.Count; i++)
        {
            if (!firstDone)
                sb.Append('|');
            else
                firstDone = false;

            sb.Append(m_unlockingMissions[i].chapter);
            sb.Append(',');
            sb.Append(m_unlockingMissions[i].id);
            sb.Append(',');
            sb.Append(m_unlockingMissions[i].startTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        for (int i = 0; i < m_unlockedMissions.Count; i++)
        {
            if (!firstDone)
                sb.Append('|');
            else
                firstDone = false;

            sb.Append(m_unlockedMissions[i].chapter);
            sb.Append(',');
            sb.Append(m_unlockedMissions[i].id);
            sb.Append(',');
            sb.Append(m_unlockedMissions[i].startTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Returns the remaining cooldown as an H:M:S string for the last matching entry, or empty if
    /// the mission is not counting down.
    /// </summary>
    public string GetUnlokingTimeStr(int id)
    {
        UnlockingMission unlocking = null;
        for (int i = 0; i < m_unlockingMissions.Count; i++)
        {
            if (m_unlockingMissions[i].id == id)
                unlocking = m_unlockingMissions[i];
        }
        if (unlocking == null)
            return string.Empty;
        // For example, cd 60 with startTick 1000 finishes at tick 61000.
        int finishTick = unlocking.startTick + m_chapters[m_currentChapter - 1].missions[id].cd * 1000;
        return Util.GetTimeStrHMS((finishTick - Environment.TickCount) / 1000);
    }

    public void Update()
    {
        // Iterates backwards so RemoveAt does not skip the next entry.
        for (int i = m_unlockingMissions.Count - 1; i >= 0; i--)
        {
            UnlockingMission um = m_unlockingMissions[i];
            int finishTick = um.startTick + m_chapters[m_currentChapter - 1].missions[um.id].cd * 1000;
            // Compared by subtraction so an entry moves once the tick has passed finishTick.
            if (Environment.TickCount - finishTick > 0)
            {
                m_unlockedMissions.Add(um);
                m_unlockingMissions.RemoveAt(i);
                if (UIWindowManager.Singleton.IsVisible<UIMission>())
                    UIWindowManager.Singleton.GetUIWindow<UIMission>().RefreshMissionItems();
            }
        }
    }

    /// <summary>
    /// Moves to the next chapter with an empty finished set and major 1; past the last chapter it
    /// does nothing.
    /// </summary>
    public void NextChapter()
    {
        if (m_currentChapter > m_chapters.Count)
            return;

        if (GameEnviroment.Instance.EnableGA)
            GA_Wrapper.AddDesignEvent(string.Format("Mission:ChapterFinish{0}", m_currentChapter));

        m_currentChapter++;
        SingletonClass<MapMaskManager>.Singleton.Update();

        m_finishedMissions.Clear();
        m_majorProgress = 1;

        RefreshCurrentMissions();
        if (MapGlobal.MainRole != null)
            MapGlobal.MainRole.RefreshPatrolParam();
    }

    public Mission GetMission(int chapter, int id)
    {
        if (chapter - 1 < 0 || chapter - 1 >= m_chapters.Count)
            return null;
        Chapter c = m_chapters[chapter - 1];
        if (!c.missions.ContainsKey(id))
            return null;
        return c.missions[id];
    }

    public int GetUnlockingMissionRestTime(int chapter, int id)
    {
        for (int i = 0; i < m_unlockingMissions.Count; i++)
        {
            var um = m_unlockingMissions[i];
            if (um.chapter == chapter && um.id == id)
            {
                // Seconds left, computed from ticks as in GetUnlokingTimeStr; 0 is returned when
                // no entry matches.
                int finishTick = um.startTick + m_chapters[chapter - 1].missions[id].cd * 1000;
                // Returns the time left in seconds, measured against the current tick count.
                return (finishTick - Environment.TickCount) / 1000;
            }
        }
        return 0;
    }

    /// <summary>
    /// True when the id is in the chapter's highest major group, not only for a single last
    /// mission.
    /// </summary>
    public bool IsChapterLastMission(int chapter, int id)
    {
        if (chapter - 1 < 0 || chapter - 1 >= m_chapters.Count)
            return false;
        Chapter c = m_chapters[chapter - 1];
        if (id / 100 == c.max)
            return true;
        return false;
    }

    /// <summary>
    /// Clamps the current chapter to the number of loaded chapters, since it can exceed the count
    /// once every chapter is done.
    /// </summary>
    public int GetCurChapterAvailable()
    {
        if (m_currentChapter >= m_chapters.Count)
            return m_chapters.Count;
        else
            return m_currentChapter;
    }

    private int _MissionUniqueId(int chapter, int id)
    {
        // For example, chapter 3 and id 305 give 30305, which stays unique while ids remain below
        // 10000.
        return chapter * 10000 + id;
    }

    /// <summary>
    /// Flattens the counters to key, value pairs in the layout the constructor and the server merge
    /// read back.
    /// </summary>
    private int[] _StepMissionToArray()
    {
        int[] arr = new int[m_stepMissions.Count * 2];
        int index = 0;
        foreach (var pair in m_stepMissions)
        {
            arr[index] = pair.Key;
            arr[index + 1] = pair.Value;
            index += 2;
        }
        return arr;
    }

    public int GetStepMissionProgress(int chapter, int id)
    {
        int uniqueId = _MissionUniqueId(chapter, id);
        if (m_stepMissions.ContainsKey(uniqueId))
            return m_stepMissions[uniqueId];
        else
            return 0;
    }
}
