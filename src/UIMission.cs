/*
 * A popup window with three tabs that switches between a mission board, a collection board and a
 * memory board. OnCreate builds the boards and one Tab object per child of "Tab", and wires each
 * Tab's button clicks to OnTab with the clicked index. OnShow reloads the collection data, selects
 * tab 0, and then refreshes every Tab so locked tabs show greyed out. OpenMemoryBoard goes to the
 * memory tab without a refresh, because SetMission sets the page first and refreshes after.
 * Per-frame updates and the show-effect callback reach the mission board only while it is visible.
 */
using System;
using UnityEngine;

public class UIMission : UINarrowWindow
{
    UIMissionMissionBoard m_missionBoard;
    UIMissionCollectionBoard m_collectionBoard;
    UIMissionMemoryBoard m_memoryBoard;
    /// <summary>
    /// Holds one entry per tab. OnCreate fills it in child order from the "Tab" object, and OnShow
    /// and DisableAll walk all of it.
    /// </summary>
    Tab[] m_tabs = new Tab[3];
    UIButton m_closeBtn;

    /// <summary>
    /// Each tab object holds its own copy of the three tab buttons. Only the current tab's object
    /// is active, and m_id marks which of its buttons stands for the tab already shown.
    /// </summary>
    public class Tab
    {
        public Transform trans;
        UIButton[] m_btns = new UIButton[3];
        Action<int> m_cb; 
        int m_id;

        public Tab(Transform trans)
        {
            this.trans = trans;
            for (int i = 0; i < 3; ++i)
            {
                // Copies the loop variable so each click lambda keeps its own index.
                int index = i;
                m_btns[i] = trans.GetChild(i).GetComponent<UIButton>();
                m_btns[i].gameObject.AddChildComponentMouseClick(() =>
                {
                    // Clicking the button for the tab already shown does nothing. For example,
                    // button 1 inside tab 1's object is ignored.
                    if (m_id != index)
                    {
                        m_cb(index);
                    }
                });
            }
        }

        /// <summary>
        /// Must run before any button is clicked, because the click handler calls m_cb.
        /// </summary>
        public void SetCb(Action<int> cb, int id)
        {
            m_cb = cb;
            m_id = id;
        }

        /// <summary>
        /// First re-enables all three buttons, undoing DisableBtn. Then it greys out the collection
        /// button when there are no collections, and the memory button when memory missions are
        /// locked. The button for this tab's own id is never greyed.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < 3; ++i)
            {
                m_btns[i].enabled = true;
                m_btns[i].isEnabled = true;
            }
            if (m_id != 1)
            {
                var btn = trans.GetChild(1).GetComponent<UIButton>();
                if (!SingletonClass<CollectionManager>.Singleton.HasAnyCollection())
                {
                    btn.isEnabled = false;
                }
            }
            if (m_id != 2)
            {
                var btn = trans.GetChild(2).GetComponent<UIButton>();
                if (!SingletonClass<MemoryMission>.Singleton.IsUnlocked())
                {
                    btn.isEnabled = false;
                }
            }
        }

        /// <summary>
        /// Turns off the UIButton component only where isEnabled is true. Greyed-out buttons keep
        /// their disabled state.
        /// </summary>
        public void DisableBtn()
        {
            for (int i = 0; i < 3; ++i)
            {
                if (m_btns[i].isEnabled)
                {
                    m_btns[i].enabled = false;
                }
            }
        }
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_missionBoard = new UIMissionMissionBoard(GetChildComponent<Transform>("MissionBoard"), CurCamera);
        m_collectionBoard = new UIMissionCollectionBoard(GetChildComponent<Transform>("CollectionBoard"));
        m_memoryBoard = new UIMissionMemoryBoard(GetChildComponent<Transform>("MemoryBoard"));
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        var t = GetChildComponent<Transform>("Tab");
        for (int i = 0; i < t.childCount; ++i)
        {
            m_tabs[i] = new Tab(t.GetChild(i));
            m_tabs[i].SetCb(OnTab, i);
        }
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        // OnHide makes the same call with the same arguments.
        HudManager.Instance.ShowInterAd(GetType().Name, 20);
        MapGlobal.Blur(true);
        HudManager.Instance.ShowRes();
        m_missionBoard.Show();
        // Must come before OnTab(0), so each opening starts the collection board on page 0 with
        // freshly loaded data.
        m_collectionBoard.Reset();
        OnTab(0);

        for (int i = 0; i < 3; ++i)
        {
            m_tabs[i].Refresh();
        }
        // Reverses the lock set by DisableAll.
        m_closeBtn.isEnabled = true;
    }

    public override void OnHide()
    {
        base.OnHide();
        HudManager.Instance.ShowInterAd(GetType().Name, 20);
        MapGlobal.Blur(false);
    }

    public override void OnShowEffectPlayOver()
    {
        // The map tutorial starts once, only after exactly one finished stage, when "MissionFtue"
        // is not stored and fast story is off. The key is written first, so later openings skip
        // this block.
        if (LocalUser.Current.FinishedStageCount == 1 && !DB.HasKey("MissionFtue") && !StoryManager.Singleton.FastStory)
        {
            DB.SetInt("MissionFtue", 1);  // first finish once
            FtueManager.Instance.ClearFtue();
            GlobalVars.CurStageNum = 10003;
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }
        base.OnShowEffectPlayOver();
        if (m_missionBoard.Visible)
        {
            m_missionBoard.OnShowEffectPlayOver();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_missionBoard.Visible)
        {
            m_missionBoard.Update();
        }
    }

    public void RefreshMissionItems()
    {
        if (m_missionBoard.Visible)
        {
            m_missionBoard.RefreshItems();
        }
    }

    void OnTab(int id)
    {
        OnTab(id, true);
    }

    /// <summary>
    /// Plays a sound, hides every tab object and board, then shows the ones for id (0 mission, 1
    /// collection, 2 memory). With refresh false, the collection or memory board is shown without
    /// being refreshed.
    /// </summary>
    void OnTab(int id, bool refresh)
    {
        Util.PlaySound("Button");
        for (int i = 0; i < m_tabs.Length; ++i)
        {
            m_tabs[i].trans.gameObject.SetActive(false);
        }
        m_tabs[id].trans.gameObject.SetActive(true);
        m_missionBoard.SetActive(false);
        m_collectionBoard.SetActive(false);
        m_memoryBoard.SetActive(false);
        if (id == 0)
        {
            m_missionBoard.SetActive(true);
        }
        if (id == 2)
        {
            m_memoryBoard.SetActive(true);
            if (refresh)
            {
                m_memoryBoard.Refresh();
            }
        }
        if (id == 1)
        {
            m_collectionBoard.SetActive(true);
            if (refresh)
            {
                m_collectionBoard.Refresh();
            }
        }
    }

    public void OpenMemoryBoard(CastleMissionManager.Mission mission)
    {
        OnTab(2, false);
        m_memoryBoard.SetMission(mission);
    }

    /// <summary>
    /// Locks the tab buttons and the close button; the next OnShow re-enables them.
    /// </summary>
    public void DisableAll()
    {
        for (int i = 0; i < m_tabs.Length; ++i)
        {
            m_tabs[i].DisableBtn();
        }
        m_closeBtn.isEnabled = false;
    }

    public void RefreshUI()
    {
        m_missionBoard.RefreshUI();
    }

    public bool TestExecuteMission()
    {
        return m_missionBoard.TestExecuteMission();
    }
}
