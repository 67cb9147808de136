using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The missions tab of the mission window: one item for each current castle mission (its icon,
/// its star cost, the rest of its cooldown), and the chapter progress. A click on an item carries
/// the mission out by its type. Missions finished elsewhere while the window was closed (a memory
/// puzzle, a quiz, an unlocked building) are collected in finishedMissions and greeted when the
/// window has shown.
/// </summary>
public class UIMissionMissionBoard
{
    /// <summary>
    /// Missions finished since the board last showed.
    /// </summary>
    public static List<int> finishedMissions = new List<int>();

    /// <summary>
    /// Set when a quiz was answered wrongly since the board last showed.
    /// </summary>
    public static bool missionSelectWrong = false;

    private Transform m_trans;
    private Transform m_item;
    private UILabel m_progress;
    private List<Transform> m_items = new List<Transform>();
    private CastleMissionManager.Mission[] m_missions = new CastleMissionManager.Mission[0];
    private float m_refreshTime;

    /// <summary>
    /// The camera is the mission window's (nothing on the board is placed by screen position).
    /// </summary>
    public UIMissionMissionBoard(Transform trans, Camera camera)
    {
        m_trans = trans;
        m_item = trans.Find("ItemList/Item");
        m_progress = trans.FindChild<UILabel>("Progress");
        m_item.gameObject.SetActive(false);
    }

    public bool Visible
    {
        get { return m_trans.gameObject.activeSelf; }
    }

    public void SetActive(bool b)
    {
        m_trans.gameObject.SetActive(b);
    }

    public void Show()
    {
        RefreshUI();
    }

    /// <summary>
    /// Greets the missions finished while the window was closed, then draws the board again.
    /// </summary>
    public void OnShowEffectPlayOver()
    {
        if (finishedMissions.Count > 0)
        {
            Util.PlaySound("35GetCollection");
            finishedMissions.Clear();
        }
        if (missionSelectWrong)
        {
            missionSelectWrong = false;
            UIMessageBox.Show(Localization.Get("MissionSelectWrong"));
        }
        RefreshUI();
    }

    /// <summary>
    /// The cooldown texts are written again once a second.
    /// </summary>
    public void Update()
    {
        m_refreshTime += Time.deltaTime;
        if (m_refreshTime < 1f)
        {
            return;
        }
        m_refreshTime = 0;
        for (int i = 0; i < m_missions.Length; i++)
        {
            RefreshTime(m_items[i], m_missions[i]);
        }
    }

    public void RefreshUI()
    {
        CastleMissionManager manager = SingletonClass<CastleMissionManager>.Singleton;
        m_progress.text = string.Format("{0}%", (int)(manager.ChapterProgress * 100));
        RefreshItems();
    }

    public void RefreshItems()
    {
        CastleMissionManager.Mission[] missions = SingletonClass<CastleMissionManager>.Singleton.CurrentMissions;
        m_missions = missions != null ? missions : new CastleMissionManager.Mission[0];
        for (int i = 0; i < m_missions.Length; i++)
        {
            if (m_items.Count <= i)
            {
                m_items.Add(Util.CopyObject(m_item.gameObject, m_item.parent).transform);
                m_items[i].LocalPositionY(m_item.localPosition.y - i * 130);
                int index = i;
                m_items[i].gameObject.AddChildComponentMouseClick(() =>
                {
                    if (index < m_missions.Length)
                    {
                        ExecuteMission(m_missions[index]);
                    }
                });
            }
            m_items[i].gameObject.SetActive(true);
            RefreshItem(m_items[i], m_missions[i]);
        }
        for (int i = m_missions.Length; i < m_items.Count; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }
    }

    private void RefreshItem(Transform item, CastleMissionManager.Mission mission)
    {
        UISprite icon = item.FindChild<UISprite>("Icon");
        icon.spriteName = mission.icon;
        item.FindChild<UILabel>("StarNum").text = mission.star.ToString();
        RefreshTime(item, mission);
    }

    private void RefreshTime(Transform item, CastleMissionManager.Mission mission)
    {
        UILabel time = item.FindChild<UILabel>("Time");
        bool unlocking = SingletonClass<CastleMissionManager>.Singleton.IsMissionUnlocking(mission.id);
        time.gameObject.SetActive(unlocking);
        if (unlocking)
        {
            time.text = SingletonClass<CastleMissionManager>.Singleton.GetUnlokingTimeStr(mission.id);
        }
    }

    /// <summary>
    /// Carries out the first current mission that can be, for the automatic test run; false when
    /// none could.
    /// </summary>
    public bool TestExecuteMission()
    {
        for (int i = 0; i < m_missions.Length; i++)
        {
            if (ExecuteMission(m_missions[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A common mission is paid and finished (a timed one starts its cooldown, and is finished
    /// once it has run out), a step mission pays one step, a quiz opens its question, a memory
    /// mission opens the memory tab. Too few stars open the no-more-stars window. False when
    /// nothing was done.
    /// </summary>
    private bool ExecuteMission(CastleMissionManager.Mission mission)
    {
        CastleMissionManager manager = SingletonClass<CastleMissionManager>.Singleton;
        Util.PlaySound("Button");

        if (mission.type == CastleMissionManager.MissionType.Memory)
        {
            UIWindowManager.Singleton.GetUIWindow<UIMission>().OpenMemoryBoard(mission);
            return true;
        }
        if (manager.IsMissionUnlocking(mission.id))
        {
            return false;
        }
        if (manager.IsMissionUnlocked(mission.id))
        {
            LoginState.Instance.ClosePopUpWindow();
            manager.FinishTimedMission(mission.id);
            finishedMissions.Add(mission.id);
            return true;
        }
        if (SingletonClass<UserData>.Singleton.Star < mission.star)
        {
            LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreStar>());
            return false;
        }

        if (mission.type == CastleMissionManager.MissionType.Selection)
        {
            UIMissionSelect.Show(mission);
            return true;
        }
        LoginState.Instance.ClosePopUpWindow();
        if (mission.type == CastleMissionManager.MissionType.Step)
        {
            manager.ExecuteStepMission(mission.chapter, mission.id);
            return true;
        }
        int id = mission.id;
        return manager.FinishMission(id, () =>
        {
            finishedMissions.Add(id);
        });
    }
}
