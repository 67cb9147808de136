/*
 * Handles multiple-choice story questions. Question content comes from a text file named after the
 * chapter and id, and is cached. Wrong answers are collected per mission id so they can be marked;
 * a correct answer clears them, finishes the mission and starts that answer's story. The
 * wrong-answer sets are stored as one string in DB under SelectMission and mirrored to
 * LocalUser.SelectMission_Server. SyncDataFromServer only ever adds server answers to them.
 */
using System.IO;

using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
public class SelectMission : SingletonClass<SelectMission>
{
    public class Data
    {
        public int correctId;
        public string head;
        public string dialog;
        public string title;
        public string image;
        public List<string> answers = new List<string>();
    }
    Dictionary<int, Data> m_datas = new Dictionary<int, Data>();
    Dictionary<int, string> m_dataNames = new Dictionary<int, string>();

    /// <summary>
    /// Wrong answers already chosen, per mission id.
    /// </summary>
    Dictionary<int, HashSet<int>> m_selected = new Dictionary<int, HashSet<int>>();
    public SelectMission()
    {
        if (DB.HasKey("SelectMission"))
        {
            // Each row is a mission id followed by its chosen answers, in the layout SaveSelect
            // writes.
            int[][] mission = DB.GetString("SelectMission").StringToIntArray2();
            for(int i = 0; i < mission.Length; i++)
            {
                int id = mission[i][0];
                HashSet<int> hs = new HashSet<int>();
                for (int j = 1; j < mission[i].Length; j++)
                {
                    hs.Add(mission[i][j]);
                }
                m_selected.Add(id, hs);
            }
        }
    }
    public void ClearData()
    {
        m_selected.Clear();
        DB.DeleteKey("SelectMission");
    }

    /// <summary>
    /// Merges by union only, and sets isChanged to true only when an answer was added.
    /// </summary>
    public void SyncDataFromServer(ref bool isChanged)
    {
        bool isDirty = false;
        int[][] mission = LocalUser.Current.SelectMission_Server.StringToIntArray2();
        if(mission != null && mission.Length > 0)
        {
            for (int i = 0; i < mission.Length; i++)
            {
                int id = mission[i][0];
                if(!m_selected.ContainsKey(id))
                    m_selected.Add(id, new HashSet<int>());
                HashSet<int> hs = m_selected[id];

                for (int j = 1; j < mission[i].Length; j++)
                {
                    if(!hs.Contains(mission[i][j]))
                    {
                        hs.Add(mission[i][j]);
                        isDirty = true;
                        isChanged = true;
                    }
                }
            }
        }
        if(isDirty)
            this.SaveSelect();
    }

    /// <summary>
    /// Question text is cached per id, and the file name uses the current chapter, so a cached
    /// entry is reloaded after the chapter changes.
    /// </summary>
    public Data Get(int id)
    {
        // For example, chapter 2 and id 305 give QA2-3-5.
        string name = string.Format("QA{0}-{1}-{2}", SingletonClass<CastleMissionManager>.Singleton.CurrentChapter, id / 100, id % 100);

        if (m_datas.ContainsKey(id) && m_dataNames[id] == name)
            return m_datas[id];

        Data d = new Data();
        string s = ResourceManager.Singleton.LoadTextFile(name);
        using (StringReader sr = new StringReader(s))
        {
            string line = sr.ReadLine();
            while (line != null)
            {
                if (line.Trim().Length == 0)
                {
                    line = sr.ReadLine();
                    continue;
                }
                // Only the first '=' splits the line, so a value may contain '='. Empty parts are
                // dropped, so each non-blank line needs text on both sides for pair[1] to exist.
                string[] pair = line.Split(new string[] { "=" }, 2, System.StringSplitOptions.RemoveEmptyEntries);

                string key = pair[0].Trim();
                string value = pair[1].Trim();

                // Stored 0-based so it compares directly with answer indexes: a file value of 2
                // becomes 1.
                if (key == "correctId")
                    d.correctId = int.Parse(value) - 1;
                else if (key == "head")
                    d.head = value;
                else if (key == "dialog")
                    d.dialog = value;
                else if (key == "title")
                    d.title = value;
                else if (key == "image")
                    d.image = value;
                else if (key.StartsWith("answer"))
                {
                    // answerN fills slot N - 1, padding with empty strings, so answers may appear
                    // in any order. A file with only answer3 gives two empty slots followed by its
                    // text.
                    int c = int.Parse(key.Substring(6));
                    while (d.answers.Count < c)
                    {
                        d.answers.Add(string.Empty);
                    }
                    d.answers[c - 1] = value;
                }

                line = sr.ReadLine();
            }
        }
        m_datas[id] = d;
        m_dataNames[id] = name;
        return d;
    }
    public bool IsSelected(int missionId, int answerId)
    {
        if (m_selected.ContainsKey(missionId) && m_selected[missionId].Contains(answerId))
            return true;
        return false;
    }
    public bool Select(int chapter, int missionId, int answerId)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            string name = string.Format("SelectMission:{0}-{1},answer{2}", chapter, missionId, answerId);
            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(name);
        }

        // Reads the cache, so Get(missionId) must have been called first.
        Data d = m_datas[missionId];
        // answerId is compared with the 0-based correctId.
        if(d.correctId == answerId)
        {
            // A correct answer erases the wrong-answer history before saving, finishing the
            // mission and playing the answer story.
            if(m_selected.ContainsKey(missionId))
                m_selected.Remove(missionId);
            SaveSelect();
            SingletonClass<CastleMissionManager>.Singleton.FinishMission(missionId, null);
            SingletonClass<StoryManager>.Singleton.SelectionStory(chapter, missionId, answerId);
            return true;
        }
        else
        {
            // A wrong answer is added to the mission's set, creating the set on first use, then
            // saved and uploaded after its story starts.
            if(m_selected.ContainsKey(missionId))
                m_selected[missionId].Add(answerId);
            else
            {
                HashSet<int> hs = new HashSet<int>();
                hs.Add(answerId);
                m_selected.Add(missionId, hs);
            }
            SaveSelect();
            SingletonClass<StoryManager>.Singleton.SelectionStory(chapter, missionId, answerId);
            SingletonClass<UserData>.Singleton.UploadUserData();
        }
        return false;
    }
    /// <summary>
    /// Entries are joined by '|', and each is the mission id followed by ",answer" for each pick,
    /// in enumeration order. For example, mission 3 with picks 1 and 2 writes "3,1,2". An empty map
    /// clears both the DB key and the server string.
    /// </summary>
    public void SaveSelect()
    {
        if(m_selected.Count == 0)
        {
            DB.DeleteKey("SelectMission");
            LocalUser.Current.SelectMission_Server = string.Empty;
        }
        else
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool isFirst = true;
            foreach (var kvp in m_selected)
            {
                if (isFirst)
                    isFirst = false;
                else
                    sb.Append('|');
                sb.Append(kvp.Key);
                foreach (int i in kvp.Value)
                {
                    sb.Append(',');
                    sb.Append(i);
                }
            }
            LocalUser.Current.SelectMission_Server = sb.ToString();
            DB.SetString("SelectMission", LocalUser.Current.SelectMission_Server);
        }
    }
}
