/*
 * Tracks which jungle ids are shown and which are cleared, persisting both sets under the
 * JungleClear and JungleShow keys in DB and mirroring them into LocalUser's server strings. The
 * constructor loads both sets, and SyncDataFromServer merges the server lists in by union only,
 * saving when anything was added. Live Jungle components register by id. Show and Clear act on a
 * registered component and record its id, but neither saves, so SaveData must be called
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public class JungleManager : SingletonClass<JungleManager>
{
    private HashSet<int> m_clear = new HashSet<int>();
    private HashSet<int> m_show = new HashSet<int>();

    /// <summary>
    /// Live components by id. Only ids present here can be shown or cleared.
    /// </summary>
    private Dictionary<int, Jungle> m_jungles = new Dictionary<int, Jungle>();

    public JungleManager()
    {
        if (DB.HasKey("JungleClear"))
        {
            int[] ids = DB.GetIntArray("JungleClear");
            for (int i = 0; i < ids.Length; i++)
            {
                m_clear.Add(ids[i]);
            }
        }

        if (DB.HasKey("JungleShow"))
        {
            int[] ids = DB.GetIntArray("JungleShow");
            for (int i = 0; i < ids.Length; i++)
            {
                m_show.Add(ids[i]);
            }
        }
    }

    public void ClearData()
    {
        m_clear.Clear();
        m_show.Clear();
        DB.DeleteKey("JungleClear");
        DB.DeleteKey("JungleShow");
    }

    /// <summary>
    /// isChanged is only ever set to true, never reset, so one flag can collect the results of
    /// several syncs.
    /// </summary>
    public void SyncDataFromServer(ref bool isChanged)
    {
        bool isDirty = false;
        int[] ids = Util.StringToIntArray(LocalUser.Current.JungleClear_Server);
        if (ids != null && ids.Length > 0)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                if (m_clear.Contains(ids[i]) == false)
                {
                    m_clear.Add(ids[i]);
                    isDirty = true;
                    isChanged = true;
                }
            }
        }

        ids = Util.StringToIntArray(LocalUser.Current.JungleShow_Server);
        if (ids != null && ids.Length > 0)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                if (m_show.Contains(ids[i]) == false)
                {
                    m_show.Add(ids[i]);
                    isDirty = true;
                    isChanged = true;
                }
            }
        }

        if (isDirty)
            this.SaveData();
    }

    public void AddJungleComponent(int id, Jungle j)
    {
        // A second registration for the same id is ignored and the first component is kept.
        if(!m_jungles.ContainsKey(id))
            m_jungles.Add(id, j);
    }

    public void NotifyDestroyComponent(int id)
    {
        m_jungles.Remove(id);
    }

    public bool IsClear(int id)
    {
        return m_clear.Contains(id);
    }

    public bool IsShow(int id)
    {
        // A cleared id counts as not shown, even if it is still in the shown set.
        return m_show.Contains(id) && !m_clear.Contains(id);
    }
    
    public void Clear(int id)
    {
        // Unregistered ids are skipped entirely, so the id is not recorded either.
        if (!m_jungles.ContainsKey(id))
            return;

        m_jungles[id].Clear();
        m_clear.Add(id);
    }

    public void Show(int id)
    {
        if (!m_jungles.ContainsKey(id))
            return;

        m_jungles[id].Load();
        m_show.Add(id);
    }

    /// <summary>
    /// Both sets are written to DB and to LocalUser together, so the local and server copies match
    /// after each save.
    /// </summary>
    public void SaveData()
    {
        int[] ids = m_clear.ToArray();
        DB.SetIntArray("JungleClear", ids);
        LocalUser.Current.JungleClear_Server = Util.IntArrayToString(ids);

        ids = m_show.ToArray();
        DB.SetIntArray("JungleShow", ids);
        LocalUser.Current.JungleShow_Server = Util.IntArrayToString(ids);
    }
}
