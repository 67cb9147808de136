/*
 * Tracks which building groups, buildings and building attachments the player has unlocked, which
 * building each group shows, and which groups are counting down to an unlock. The constructor
 * loads the group table from config and restores every set from DB. The mutating methods change
 * only memory, and SaveData writes everything back to DB and to the LocalUser server strings.
 * SyncDataFromServer merges those server strings into local state without removing anything.
 * Mission progress read from CastleMissionManager decides when a countdown entry is dropped as
 * stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class BuildingManager : SingletonClass<BuildingManager>
{
    public enum PayType
    {
        COIN,
        STAR
    }

    /// <summary>
    /// Filled from config by the constructor. ChangeBuilding, UnlockBuilding and
    /// FinishUnlockingBuilding index it by group id, treating the id as a list position, so config
    /// rows need to run in id order from 0.
    /// </summary>
    public List<BuildingGroupData> BuildingGroups = new List<BuildingGroupData>();
    /// <summary>
    /// One slot per group id holding the chosen building index, where -1 means no choice; its
    /// length is GroupMax at construction.
    /// </summary>
    public int[] GroupSelect;
    private HashSet<int> m_unlockedBuildingGroups = new HashSet<int>();
    /// <summary>
    /// Building ids packed as group * 10 + index.
    /// </summary>
    private HashSet<int> m_unlockedBuildings = new HashSet<int>();

    /// <summary>
    /// Groups with a running unlock countdown, keyed by group id; an entry leaves when the group is
    /// unlocked or when the mission it waits for is passed.
    /// </summary>
    private Dictionary<int, UnlockingBuildingGroup> m_unlockingBuildingGroup;
    private HashSet<int> m_unlockedBuildingAttachs = new HashSet<int>();
    /// <summary>
    /// One more than the largest group id in config, and at least 1. LoadBuildingGroup sets it, so
    /// it is valid only after that has run.
    /// </summary>
    public static int GroupMax;

    public BuildingManager()
    {
        BuildingGroups = LoadBuildingGroup();
        // LoadBuildingGroup has just set GroupMax, so the array is sized from the loaded config
        // and every slot starts as no choice.
        GroupSelect = new int[GroupMax];
        for (int i = 0; i < GroupSelect.Length; i++)
        {
            GroupSelect[i] = -1;
        }

        int[] select = Util.ParseStringToIntArray(DB.GetString("BuildingGroupSelect"), new string[] { "|" });
        // Saved selections beyond GroupMax are dropped, and slots with no saved value keep -1.
        for (int i = 0; i < GroupSelect.Length && i < select.Length; i++)
        {
            GroupSelect[i] = select[i];
        }

        int[] buildingGroupUnlock = DB.GetIntArray("BuildingGroupUnlock");
        for (int i = 0; i < buildingGroupUnlock.Length; i++)
        {
            m_unlockedBuildingGroups.Add(buildingGroupUnlock[i]);
        }

        int[] buildingUnlock = DB.GetIntArray("BuildingUnlock");
        for (int i = 0; i < buildingUnlock.Length; i++)
        {
            m_unlockedBuildings.Add(buildingUnlock[i]);
        }

        int[] buildingAttachUnlock = DB.GetIntArray("BuildingAttachUnlock");
        for (int i = 0; i < buildingAttachUnlock.Length; i++)
        {
            m_unlockedBuildingAttachs.Add(buildingAttachUnlock[i]);
        }

        // With no saved key the dictionary starts empty, so the parser is never given an empty
        // string from here.
        if (DB.HasKey("BuildingUnlockingBuildingGroup"))
        {
            m_unlockingBuildingGroup = _AnalyseBuildingGroupData(DB.GetString("BuildingUnlockingBuildingGroup"));
        }
        else
        {
            m_unlockingBuildingGroup = new Dictionary<int, UnlockingBuildingGroup>();
        }
        // Saved countdowns whose mission is already passed are dropped at once, which needs
        // CastleMissionManager's singleton to be readable during construction.
        RemoveErrorUnlockingData();
    }

    #region Building Group

    /// <summary>
    /// One row of the BuildingGroup config. pay stays null when the row has no fifth column, and
    /// ChangeBuilding then unlocks the group's buildings for free.
    /// </summary>
    public class BuildingGroupData
    {
        public int id;
        public int chapter;
        public int buildingCount;
        public string name;
        public GameRewards.RewardValue pay;
        /// <summary>
        /// FinishUnlockingBuilding dereferences it, so it must be assigned before a countdown for
        /// this group finishes.
        /// </summary>
        public Building buidingComponent;

        public BuildingGroupData()
        {
        }
    }

    public static List<BuildingGroupData> LoadBuildingGroup()
    {
        List<BuildingGroupData> ret = new List<BuildingGroupData>();
        // Reset before loading so that a reload recomputes it; for example, ids 0 to 4 give
        // GroupMax 5.
        GroupMax = 1;
        CapsConfig.LoadConfigFile("BuildingGroup", (string[] values) =>
        {
            BuildingGroupData data = new BuildingGroupData();
            data.id = int.Parse(values[0]);
            data.chapter = int.Parse(values[1]);
            data.buildingCount = int.Parse(values[2]);
            data.name = values[3];
            if (values.Length > 4)
            {
                // Only the first reward of the parsed string is kept as the price.
                GameRewards payData = CapsConfig.TranslateStrToRewards(values[4]);
                data.pay = payData.Items[0];
            }

            ret.Add(data);

            if (data.id >= GroupMax)
            {
                GroupMax = data.id + 1;
            }
        });
        return ret;
    }

    /// <summary>
    /// Empties every set and deletes each DB key; the LocalUser server strings keep their old
    /// values until SaveData runs.
    /// </summary>
    public void ClearData()
    {
        DB.DeleteKey("BuildingGroupSelect");
        GroupSelect = DB.GetIntArray("BuildingGroupSelect", -1, GroupMax);
        m_unlockedBuildingGroups.Clear();
        DB.DeleteKey("BuildingGroupUnlock");
        m_unlockedBuildings.Clear();
        DB.DeleteKey("BuildingUnlock");
        m_unlockingBuildingGroup.Clear();
        DB.DeleteKey("BuildingAttachUnlock");
        m_unlockedBuildingAttachs.Clear();
        DB.DeleteKey("BuildingUnlockingBuildingGroup");
    }

    /// <summary>
    /// Merges server state into local state by union only, so nothing local is removed or
    /// overwritten. isChanged is only ever set to true, so callers can combine several syncs into
    /// one flag, and the data is saved only when something was added.
    /// </summary>
    public void SyncDataFromServer(ref bool isChanged)
    {
        bool isSave = false;
        int[] array = Util.StringToIntArray(LocalUser.Current.BuildingGroupUnlock_Server);
        for (int i = 0; array != null && i < array.Length; i++)
        {
            if (!m_unlockedBuildingGroups.Contains(array[i]))
            {
                m_unlockedBuildingGroups.Add(array[i]);
                isSave = true;
                isChanged = true;
            }
        }

        // Groups were merged first, so buildings of a group unlocked by this same sync pass the
        // group check below.
        array = Util.StringToIntArray(LocalUser.Current.BuildingUnlock_Server);
        for (int i = 0; array != null && i < array.Length; i++)
        {
            // Ids are group * 10 + index, so id 47 belongs to group 4; buildings of groups still
            // locked are skipped.
            int groupId = array[i] / 10;
            if (m_unlockedBuildingGroups.Contains(groupId) &&
                !m_unlockedBuildings.Contains(array[i]))
            {
                m_unlockedBuildings.Add(array[i]);
                isSave = true;
                isChanged = true;
            }
        }

        array = Util.StringToIntArray(LocalUser.Current.BuildingAttachUnlock_Server);
        for (int i = 0; array != null && i < array.Length; i++)
        {
            if (!m_unlockedBuildingAttachs.Contains(array[i]))
            {
                m_unlockedBuildingAttachs.Add(array[i]);
                isSave = true;
                isChanged = true;
            }
        }

        array = Util.StringToIntArray(LocalUser.Current.BuildingGroupSelect_Server);
        for (int i = 0; array != null && i < array.Length; i++)
        {
            // A server selection fills only empty local slots of unlocked groups; the local choice
            // always wins. Server entries beyond the local GroupMax are ignored.
            if (array[i] >= 0 &&
                i < GroupSelect.Length &&
                GroupSelect[i] < 0 &&
                m_unlockedBuildingGroups.Contains(i))
            {
                GroupSelect[i] = array[i];
                isSave = true;
                isChanged = true;
            }
        }

        // A countdown from the server is taken only for a group that is neither unlocked nor
        // already counting down locally.
        if (!string.IsNullOrEmpty(LocalUser.Current.BuildingUnlockingBuildingGroup_Server))
        {
            Dictionary<int, UnlockingBuildingGroup> newBuildingGroup =
                    _AnalyseBuildingGroupData(LocalUser.Current.BuildingUnlockingBuildingGroup_Server);
            foreach (KeyValuePair<int, UnlockingBuildingGroup> pair in newBuildingGroup)
            {
                if (!m_unlockedBuildingGroups.Contains(pair.Key) && !m_unlockingBuildingGroup.ContainsKey(pair.Key))
                {
                    m_unlockingBuildingGroup.Add(pair.Key, pair.Value);
                    isSave = true;
                    isChanged = true;
                }
            }
        }

        // Runs before saving, so countdowns merged above for missions already passed are not
        // written back.
        RemoveErrorUnlockingData();
        if (isSave)
        {
            SaveData();
        }
    }

    /// <summary>
    /// Remove error unlocking data 
    /// </summary>
    private void RemoveErrorUnlockingData()
    {
        // Drops countdowns for missions already passed: an earlier chapter, or the current chapter
        // with missionId / 100 below MajorProgress. For example, missionId 305 with MajorProgress
        // 4 is removed. Keys are gathered first because removing from a Dictionary during foreach
        // throws.
        List<int> removeList = new List<int>();
        foreach(KeyValuePair<int,UnlockingBuildingGroup> pair in m_unlockingBuildingGroup)
        {
            if(pair.Value.chapter < SingletonClass<CastleMissionManager>.Singleton.CurrentChapter)
            {
                removeList.Add(pair.Key);
            }
            else if(pair.Value.chapter == SingletonClass<CastleMissionManager>.Singleton.CurrentChapter &&
                pair.Value.missionId/100 < SingletonClass<CastleMissionManager>.Singleton.MajorProgress)
            {
                removeList.Add(pair.Key);
            }
        }

        for(int i=0; i<removeList.Count; i++)
        {
            m_unlockingBuildingGroup.Remove(removeList[i]);
        }
    }

    /// <summary>
    /// Overload for callers that do not need to know whether coins ran out.
    /// </summary>
    public bool ChangeBuilding(int group, int index)
    {
        bool value = false;
        return ChangeBuilding(group, index, ref value);
    }

    /// <summary>
    /// Writes the selection and all three unlock sets to DB, mirrors them into the LocalUser server
    /// strings, then saves the countdowns. ChangeBuilding, the Unlock methods and
    /// AddUnlockingBuildingGroup do not call it themselves.
    /// </summary>
    public void SaveData()
    {
        DB.SetIntArray("BuildingGroupSelect", GroupSelect);
        LocalUser.Current.BuildingGroupSelect_Server = Util.IntArrayToString(GroupSelect);
        int[] array = m_unlockedBuildingGroups.ToArray();

        DB.SetIntArray("BuildingGroupUnlock", array);
        LocalUser.Current.BuildingGroupUnlock_Server = Util.IntArrayToString(array);

        array = m_unlockedBuildings.ToArray();

        DB.SetIntArray("BuildingUnlock", m_unlockedBuildings.ToArray());
        LocalUser.Current.BuildingUnlock_Server = Util.IntArrayToString(array);

        array = m_unlockedBuildingAttachs.ToArray();
        DB.SetIntArray("BuildingAttachUnlock", m_unlockedBuildingAttachs.ToArray());
        LocalUser.Current.BuildingAttachUnlock_Server = Util.IntArrayToString(array);

        array = m_unlockedBuildingAttachs.ToArray();
        DB.SetIntArray("BuildingAttachUnlock", m_unlockedBuildingAttachs.ToArray());

        SaveUnlokingBuilding();
    }

    /// <summary>
    /// Selects building index in group, unlocking it first when needed. In a locked group the
    /// chosen building and then the group are unlocked without payment. In an unlocked group a
    /// locked building costs the group's pay; if ConsumeCoins fails, notEnoughCoin is set and false
    /// is returned with nothing changed.
    /// </summary>
    public bool ChangeBuilding(int group, int index, ref bool notEnoughCoin)
    {
        bool unlockGroup = false;
        if (!IsBuildingGroupUnlock(group))
        {
            unlockGroup = true;
        }
        // IsBuildingUnlock is false for any building of a locked group, so the free path always
        // reaches UnlockBuilding.
        if (!IsBuildingUnlock(group, index))
        {
            if (unlockGroup)
            {
                UnlockBuilding(group, index);
            }
            else
            {
                BuildingGroupData data = BuildingGroups[group];
                if (data.pay != null)
                {
                    if (data.pay.Type == GameRewardType.Gold)
                    {
                        notEnoughCoin = !PaymentManager.GetInstance().ConsumeCoins(data.pay.Value);
                    }
                    else if (data.pay.Type == GameRewardType.Star)
                    {
                        
                    }

                    if (notEnoughCoin)
                    {
                        return false;
                    }

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, 
                            "Coins", data.pay.Value, "Building", "UnlockBuilding");
                    }
                }
                UnlockBuilding(group, index);
            }
        }
        if (unlockGroup)
        {
            UnlockBuildingGroup(group);
        }
        // The selection is set even when the building was already chosen, and nothing here is
        // saved.
        GroupSelect[group] = index;
        return true;
    }

    /// <summary>
    /// Ids outside 0..GroupMax-1 are refused with false; unlocking also ends any countdown for the
    /// group.
    /// </summary>
    public bool UnlockBuildingGroup(int group)
    {
        if (group < 0 || group >= GroupMax)
        {
            return false;
        }

        m_unlockedBuildingGroups.Add(group);
        if (m_unlockingBuildingGroup.ContainsKey(group))
        {
            m_unlockingBuildingGroup.Remove(group);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Building:Unlock Group:" + group);
        }

        return true;
    }

    public void UnlockBuilding(int group, int index)
    {
        BuildingGroupData data = BuildingGroups[group];
        // Adds the packed id with no group or payment check; ChangeBuilding makes those checks
        // before calling it.
        int id = GetBuildingId(group, index);
        m_unlockedBuildings.Add(id);

        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Building:Unlocked:" + id);
        }
    }

    private int GetBuildingId(int group, int index)
    {
        // Group 3 with index 2 gives 32. The index has to stay within 0..9 for ids of different
        // groups to stay distinct, and SyncDataFromServer relies on id / 10 giving back the group.
        return group * 10 + index;
    }

    public bool IsBuildingUnlock(int group, int index)
    {
        // A building counts as unlocked only while its group is unlocked too.
        if (!IsBuildingGroupUnlock(group))
        {
            return false;
        }
        int buildingId = GetBuildingId(group, index);
        return m_unlockedBuildings.Contains(buildingId);
    }

    public bool IsBuildingGroupUnlock(int group)
    {
        return m_unlockedBuildingGroups.Contains(group);
    }

    public bool IsUnlocking(int group)
    {
        return m_unlockingBuildingGroup.ContainsKey(group);
    }

    /// <summary>
    /// return rest seconds of unlocking building
    /// </summary>
    /// <param name="id">building group id</param>
    /// <returns></returns>
    public int GetUnlokingRestTime(int id)
    {
        // Throws KeyNotFoundException when the group has no countdown, so check IsUnlocking first.
        // The result is truncated toward zero and goes negative after the end: 2500 ms left gives
        // 2, and 1500 ms overdue gives -1.
        UnlockingBuildingGroup unlockData = m_unlockingBuildingGroup[id];
        int tick = unlockData.endTick - Environment.TickCount;
        return tick / 1000;
    }

    /// <summary>
    /// Starts a countdown of cd seconds for groupId, tied to the chapter and mission whose
    /// completion ends it. An existing countdown for the group is kept unchanged, though the
    /// analytics event is still sent, and nothing is saved here.
    /// </summary>
    public void AddUnlockingBuildingGroup(int groupId, int chapter, int missionId, int cd)
    {
        DateTime timenow = Util.Now();
        UnlockingBuildingGroup data = new UnlockingBuildingGroup(chapter, missionId, timenow.AddSeconds(cd));

        if (GameEnviroment.Instance.EnableGA)
        {

            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Building:Unlocking:" + groupId );
        }

        if (!m_unlockingBuildingGroup.ContainsKey(groupId))
        {
            m_unlockingBuildingGroup.Add(groupId, data);
        }
    }

    public UnlockingBuildingGroup GetUnlockingBuildingGroup(int group)
    {
        // Returns null when the group has no countdown.
        if (m_unlockingBuildingGroup.ContainsKey(group))
        {
            return m_unlockingBuildingGroup[group];
        }
        return null;
    }

    public void SaveUnlokingBuilding()
    {
        // With no countdowns the DB key is removed and the server string emptied, and both readers
        // treat that as no data.
        if (m_unlockingBuildingGroup.Count == 0)
        {
            DB.DeleteKey("BuildingUnlockingBuildingGroup");
            LocalUser.Current.BuildingUnlockingBuildingGroup_Server = string.Empty;
        }
        else
        {
            bool isfirst = true;
            StringBuilder sb = new StringBuilder();
            // The format must match _AnalyseBuildingGroupData: groupId,chapter,missionId,endTime
            // per entry, joined by '|'. endTime uses the invariant culture's DateTime format, so
            // another device reads it the same way; it must not contain ',' or '|'.
            foreach(KeyValuePair<int,UnlockingBuildingGroup> pair in m_unlockingBuildingGroup)
            {
                if(!isfirst)
                {
                    sb.Append('|');
                }
                else
                {
                    isfirst = false;
                }
                sb.Append(pair.Key);
                sb.Append(',');
                sb.Append(pair.Value.chapter);
                sb.Append(',');
                sb.Append(pair.Value.missionId);
                sb.Append(',');
                sb.Append(pair.Value.endTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            LocalUser.Current.BuildingUnlockingBuildingGroup_Server = sb.ToString();
            DB.SetString("BuildingUnlockingBuildingGroup", LocalUser.Current.BuildingUnlockingBuildingGroup_Server);
        }
        
    }

    /// <summary>
    /// Completes the first countdown tied to this chapter and mission. The group shows building 0,
    /// its Building component is unlocked and the build animation is destroyed; the break limits
    /// this to one entry.
    /// </summary>
    public void FinishUnlockingBuilding(int chapterId, int missionId)
    {
        foreach(KeyValuePair<int,UnlockingBuildingGroup> pair in m_unlockingBuildingGroup)
        {
            if(pair.Value.chapter == chapterId && pair.Value.missionId == missionId)
            {
                Building building = BuildingGroups[pair.Key].buidingComponent;
                GroupSelect[pair.Key] = 0;
                BuildingGroups[pair.Key].buidingComponent.Unlock(null);
                //Add Unlocked building group only when the building is unlocked
                m_unlockedBuildingGroups.Remove(pair.Key);
                SaveData();
                if(building.buildAnim != null)
                {
                    UnityEngine.Object.Destroy(building.buildAnim.gameObject);
                    building.buildAnim = null;
                }
                break;
            }
        }
    }

    /// <summary>
    /// One countdown. endTime is the wall-clock end that gets saved, and endTick is the same moment
    /// on Environment.TickCount's millisecond clock, which GetUnlokingRestTime uses.
    /// </summary>
    public class UnlockingBuildingGroup
    {
        public int chapter;
        public int missionId;
        public DateTime endTime;
        public int endTick;

        public UnlockingBuildingGroup(int chapter, int missionId, DateTime endTime)
        {
            this.chapter = chapter;
            this.missionId = missionId;
            this.endTime = endTime;
            // Recomputed from the current clock on each construction, so a countdown read back
            // from a save keeps running toward the same endTime. For example, endTime 90 s ahead
            // with TickCount 1,000,000 gives endTick 1,090,000.
            TimeSpan span = endTime - Util.Now();
            endTick = Environment.TickCount + (int)span.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Parses the format SaveUnlokingBuilding writes, so "3,2,205,&lt;time&gt;" becomes group 3
    /// counting down for chapter 2, mission 205. A malformed field makes int.Parse or
    /// DateTime.Parse throw, an empty string fails at the first int.Parse, and a repeated group id
    /// makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, UnlockingBuildingGroup> _AnalyseBuildingGroupData(string str)
    {
        Dictionary<int, UnlockingBuildingGroup> newBuildingGroup = new Dictionary<int, UnlockingBuildingGroup>();
        string[] array = str.Split('|');
        for (int i = 0; i < array.Length; i++)
        {
            string[] sArrayTemp = array[i].Split(',');
            int groupId = int.Parse(sArrayTemp[0]);
            int chapterId = int.Parse(sArrayTemp[1]);
            int missionId = int.Parse(sArrayTemp[2]);

            UnlockingBuildingGroup data = new UnlockingBuildingGroup(chapterId,
                missionId,
                DateTime.Parse(sArrayTemp[3], System.Globalization.CultureInfo.InvariantCulture));
            newBuildingGroup.Add(groupId, data);
        }
        return newBuildingGroup;
    }

    #endregion

    #region Building Attach

    public bool IsAttachUnlocked(int group, int attachIndex)
    {
        int id = GetAttachDataId(group, attachIndex);
        return m_unlockedBuildingAttachs.Contains(id);
    }

    public void UnlockBuildingAttach(int group, int attachIndex)
    {
        // Records the attachment without any payment or group check.
        int id = GetAttachDataId(group, attachIndex);
        m_unlockedBuildingAttachs.Add(id);


        if (GameEnviroment.Instance.EnableGA)
        {
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Building:Unlock Attach:" + id);
        }
    }

    private int GetAttachDataId(int group, int attachIndex)
    {
        // Packed like building ids but kept in a separate set, so attachment 32 and building 32 do
        // not clash.
        return group * 10 + attachIndex;
    }

    #endregion
}
