/*
 * Loads memory puzzles from the Memory config and tracks which are finished. Each puzzle lists
 * groups with their correct option, 1-based, which CheckFinish compares against the 0-based
 * BuildingManager.GroupSelect. The finished set is stored as an int array under
 * MemoryMissionFinished. The constructor loads it and, unless MemoryMissionErrorNoFix is set,
 * reconciles it with castle mission progress. The first puzzle's answers can be replaced by the
 * player's own selections, which are saved once under FirstMemoryMission.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MemoryMission : SingletonClass<MemoryMission>
{
    public class MemoryGroup
    {
        public int group;
        public int correctId;
    }

    public class Data
    {
        public int id;
        public int missionChapter;
        public int missionId;
        public string image;
        public List<MemoryGroup> memoryGroup = new List<MemoryGroup>();
    }

    HashSet<int> m_finished;

    public List<Data> Datas;

    public MemoryMission()
    {
        this.Datas = new List<Data>();
        m_finished = new HashSet<int>();
        // Each row holds id, chapter, a mission reference resolved by
        // CastleMissionManager.GetIdByData, image, and group,correctId pairs joined by '|'. For
        // example, "2,1|5,3" gives group 2 answer 1 and group 5 answer 3.
        CapsConfig.LoadConfigFile("Memory", (string[] values) =>
        {
            Data data = new Data();
            data.id = int.Parse(values[0]);
            data.missionChapter = int.Parse(values[1]);
            data.missionId = CastleMissionManager.GetIdByData(values[2]);
            data.image = values[3];
            string[] ss = values[4].Split('|');
            foreach (string s in ss)
            {
                string[] sss = s.Split(',');
                MemoryGroup mg = new MemoryGroup();
                mg.group = int.Parse(sss[0]);
                mg.correctId = int.Parse(sss[1]);
                data.memoryGroup.Add(mg);
            }
            this.Datas.Add(data);
        }, null);

        // Must run after the config load, because it overwrites answers in Datas[0].
        LoadFirstMemoryMission();
        ReloadFinishedMission();

        //Warning ：迁就老存档问题，存在任务完成却还没存入本地数据库的问题。
        if (CastleEnviroment.Instance.MemoryMissionErrorNoFix == true)
            return;

        // Finished status here is derived from progress. A puzzle is finished when the current
        // chapter is past its chapter, or in its chapter when MajorProgress exceeds missionId /
        // 100. For missionId 305 that is 3, so progress 4 marks it finished and progress 3 does
        // not.
        int chapter = SingletonClass<CastleMissionManager>.Singleton.CurrentChapter;
        int progress = SingletonClass<CastleMissionManager>.Singleton.MajorProgress;
        bool hadChange = false;
        // The loop index is the id, so finished ids are positions in Datas.
        for (int id = 0; id < this.Datas.Count; id++)
        {
            if (m_finished.Contains(id))
                continue;

            Data m = this.Datas[id];
            int missionProgress = m.missionId / 100;
            if (chapter > m.missionChapter || (chapter == m.missionChapter && progress > missionProgress))
            {
                m_finished.Add(id);
                hadChange = true;
            }
        }

        // A second pass drops ids, including ones loaded from DB, whose mission has not yet been
        // passed by the same rule.
        List<int> removeIds = new List<int>();
        foreach (int id in m_finished)
        {
            Data m = this.Datas[id];
            int missionProgress = m.missionId / 100;
            if (m.missionChapter > chapter || (chapter == m.missionChapter && missionProgress >= progress))
            {
                removeIds.Add(id);
            }
        }
        for(int i = 0; i < removeIds.Count; i++)
        {
            hadChange = true;
            m_finished.Remove(removeIds[i]);
        }

        if (hadChange)
            SaveData();
    }

    public void ReloadFinishedMission()
    {
        m_finished.Clear();
        string ms = DB.GetString("MemoryMissionFinished");
        if (!string.IsNullOrEmpty(ms))
        {
            int[] ids = ms.ParseStringToIntArray("|");
            for (int i = 0; i < ids.Length; i++)
                m_finished.Add(ids[i]);
        }
    }

    /// <summary>
    /// Returns the position among the currently open memories, not in Datas, or -1 when none
    /// matches.
    /// </summary>
    public int GetPageId(int chapter, int id)
    {
        List<Data> m = GetOpenMemories();
        for (int i = 0; i < m.Count; i++)
        {
            Data data = m[i];
            if (data.missionChapter == chapter && data.missionId == id)
                return i;
        }
        return -1;
    }

    public bool IsFinished(int id)
    {
        return m_finished.Contains(id);
    }

    /// <summary>
    /// Returns true only on the call that newly finishes a puzzle; an id already finished returns
    /// false.
    /// </summary>
    public bool CheckFinish(int id)
    {
        if (m_finished.Contains(id))
            return false;

        // Puzzle 0 looks only at its second group and is marked finished when that selection
        // differs from the stored answer.
        if (id == 0)
        {
            int g = SingletonClass<BuildingManager>.Singleton.GroupSelect[this.Datas[id].memoryGroup[1].group];
            if (g != Datas[id].memoryGroup[1].correctId - 1)
            {
                m_finished.Add(id);
                return true;
            }
            return false;
        }
        
        bool isFinish = true;
        // Every other puzzle finishes only when every group matches; the -1 converts the 1-based
        // correctId to GroupSelect's 0-based value.
        for (int i = 0; i < Datas[id].memoryGroup.Count; i++)
        {
            int g = SingletonClass<BuildingManager>.Singleton.GroupSelect[this.Datas[id].memoryGroup[i].group];
            if (g != Datas[id].memoryGroup[i].correctId - 1)
            {
                isFinish = false;
                break;
            }
        }

        if (isFinish)
            m_finished.Add(id);
        return isFinish;
    }

    public bool IsCorrect(int id, int index)
    {
        // Here the id is shifted by one: 0 always counts as correct, and id n reads Datas[n - 1].
        if (id == 0)
            return true;

        MemoryGroup m = this.Datas[id - 1].memoryGroup[index];
        int g = SingletonClass<BuildingManager>.Singleton.GroupSelect[m.group];
        if (g == m.correctId - 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty set deletes the DB key. Otherwise the array is written and the string DB stores is
    /// copied to LocalUser.
    /// </summary>
    public void SaveData()
    {
        if(m_finished.Count == 0)
        {
            DB.DeleteKey("MemoryMissionFinished");
            return;
        }

        int[] ss = m_finished.ToArray();
        DB.SetIntArray("MemoryMissionFinished", ss);
        LocalUser.Current.MemoryMissionFinished = DB.GetString("MemoryMissionFinished");
    }

    /// <summary>
    /// Unlocked once the first entry is reached: in any later chapter, or in its own chapter with
    /// MajorProgress at least missionId / 100.
    /// </summary>
    public bool IsUnlocked()
    {
        CastleMissionManager ms = SingletonClass<CastleMissionManager>.Singleton;
        if (this.Datas.Count > 0)
        {
            if (ms.CurrentChapter > this.Datas[0].missionChapter)
                return true;

            if (ms.CurrentChapter >= this.Datas[0].missionChapter && 
                ms.MajorProgress >= this.Datas[0].missionId / 100)
                return true;
        }
        return false;
    }

    /// <summary>
    /// 返回所有已开放的回忆列
    /// </summary>
    public List<Data> GetOpenMemories()
    {
        // Opens one step before IsUnlocked's rule: missionId 305 opens at progress 2 in its
        // chapter, since 305 / 100 - 1 is 2.
        CastleMissionManager ms = SingletonClass<CastleMissionManager>.Singleton;
        List<Data> opens = new List<Data>();
        for(int i = 0; i < this.Datas.Count; i++)
        {
            if (ms.CurrentChapter > this.Datas[i].missionChapter)
            {
                opens.Add(this.Datas[i]);
            }
            else if (ms.CurrentChapter >= this.Datas[i].missionChapter && 
                ms.MajorProgress >= this.Datas[i].missionId / 100 - 1)
            {
                opens.Add(this.Datas[i]);
            }
        }
        return opens;
    }

    /// <summary>
    /// Runs only while the key is absent. It takes the player's current picks for the first three
    /// groups of Datas[0], converts them to 1-based, stores them, and applies them as that puzzle's
    /// answers.
    /// </summary>
    public void CheckFirstMemoryMission()
    {
        if (DB.HasKey("FirstMemoryMission") == false)
        {
            // save
            Data backup = this.Datas[0];
            int[] memory = new int[3];
            for (int j = 0; j < 3; j++)
            {
                memory[j] = SingletonClass<BuildingManager>.Singleton.GroupSelect[backup.memoryGroup[j].group] + 1;
            }
            DB.SetIntArray("FirstMemoryMission", memory);

            LoadFirstMemoryMission();
        }
    }

    /// <summary>
    /// Assumes Datas[0] has at least three groups and the stored array has three entries.
    /// </summary>
    void LoadFirstMemoryMission()
    {
        if (DB.HasKey("FirstMemoryMission"))
        {
            int[] backup = DB.GetIntArray("FirstMemoryMission");
            Data data = this.Datas[0];
            data.memoryGroup[0].correctId = backup[0];
            data.memoryGroup[1].correctId = backup[1];
            data.memoryGroup[2].correctId = backup[2];
        }
    }
}
