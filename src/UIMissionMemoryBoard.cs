/*
 * Shows one memory page at a time: an image, a description, a row of building items marked right
 * or wrong, a finger on the first wrong item, and up to two rewards. Refresh reloads the open
 * memories, runs CheckFinish on the current page, and then redraws the page at m_pageId. Clicking
 * a wrong item closes the popup and opens the building-change window. When that window finishes,
 * the mission window reopens through OpenMemoryBoard, which calls SetMission and so refreshes
 * again. Finishing a page finishes its mission and shows its reward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIMissionMemoryBoard
{
    Transform m_trans;
    /// <summary>
    /// Item clones are made on demand from the hidden template m_item and reused across pages.
    /// Clones beyond the current page's group count are hidden.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    Transform m_item;
    UITexture m_image;
    UILabel m_desc;
    UILabel m_name;
    UIButton m_leftBtn;
    UIButton m_rightBtn;
    Transform m_finger;

    /// <summary>
    /// The two reward slots, "Item1" and "Item2".
    /// </summary>
    Transform[] m_rewardTrans = new Transform[2];

    int m_pageId;
    CastleMissionManager.Mission m_missionData;

    /// <summary>
    /// Open memories in page order; m_pageId indexes into this list.
    /// </summary>
    public List<MemoryMission.Data> m_openData = new List<MemoryMission.Data>();

    public UIMissionMemoryBoard(Transform trans)
    {
        m_trans = trans;
        m_image = trans.FindChild<UITexture>("Image");
        m_desc = trans.FindChild<UILabel>("Desc");
        m_name = trans.FindChild<UILabel>("Name");
        m_item = trans.Find("ItemList/Item");
        m_finger = trans.Find("ItemList/Finger");
        m_leftBtn = trans.FindChild<UIButton>("LeftBtn");
        m_rightBtn = trans.FindChild<UIButton>("RightBtn");

        m_rewardTrans[0] = trans.Find("Item1");
        m_rewardTrans[1] = trans.Find("Item2");

        // Hides the template so only its clones appear in the list.
        m_item.gameObject.SetActive(false);
        trans.AddChildComponentMouseClick("LeftBtn", OnLeftBtn);
        trans.AddChildComponentMouseClick("RightBtn", OnRightBtn);
    }

    public void SetActive(bool b)
    {
        m_trans.gameObject.SetActive(b);
    }

    public void SetMission(CastleMissionManager.Mission mission)
    {
        m_missionData = mission;
        // The page is taken from the mission's chapter and id.
        m_pageId = SingletonClass<MemoryMission>.Singleton.GetPageId(mission.chapter, mission.id);

        Refresh();
        // The memory tutorial starts once, only on page 0 and only while "MemoryMissionFtue" is
        // not stored.
        if (m_pageId == 0 && !DB.HasKey("MemoryMissionFtue"))
        {
            DB.SetInt("MemoryMissionFtue", 1);
            FtueManager.Instance.ClearFtue();
            GlobalVars.CurStageNum = 10002;
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }
    }

    public void Refresh()
    {
        m_openData = SingletonClass<MemoryMission>.Singleton.GetOpenMemories();
        SingletonClass<MemoryMission>.Singleton.CheckFirstMemoryMission();

        // Runs after m_openData is reloaded and before the finished state is read for drawing.
        CheckFinish();

        var all = SingletonClass<MemoryMission>.Singleton.IsFinished(m_pageId);

        m_leftBtn.isEnabled = true;
        m_rightBtn.isEnabled = true;
        if (m_pageId <= 0)
        {
            m_leftBtn.isEnabled = false;
        }
        // Disables the right button on the last open page. For example, with 3 open memories the
        // pages are 0 to 2.
        if (m_pageId >= m_openData.Count - 1)
        {
            m_rightBtn.isEnabled = false;
        }

        var d = m_openData[m_pageId];

        // A finished page uses the "Finish" variants of the description key and image path.
        if (all)
        {
            m_desc.text = Util.GetLocalizeReplaceKey("MemoryMissionDescFinish" + d.id);
            m_image.mainTexture = Resources.Load<Texture>("Image/" + d.image + "Finish");
        }
        else
        {
            m_desc.text = Util.GetLocalizeReplaceKey("MemoryMissionDesc" + d.id);
            m_image.mainTexture = Resources.Load<Texture>("Image/" + d.image);
        }
        m_name.text = string.Format(Localization.Get("MemoryFragment"), d.id);

        // Index of the first item not counted as right, or -1 when every item is right.
        int finish = -1;
        for (int i = 0; i < d.memoryGroup.Count; ++i)
        {
            if (m_items.Count <= i)
            {
                m_items.Add(Util.CopyObject(m_item.gameObject, m_item.parent).transform);
                // New clones are placed 130 units apart on x, so item 2 sits at 260.
                m_items[i].LocalPositionX(i * 130);
            }
            m_items[i].gameObject.SetActive(true);
            var f = RefreshItem(i, d, all);
            if (!f && finish == -1)
            {
                finish = i;
            }
        }
        for (int i = d.memoryGroup.Count; i < m_items.Count; ++i)
        {
            m_items[i].gameObject.SetActive(false);
        }
        if (finish != -1)
        {
            m_finger.gameObject.SetActive(true);
            // Puts the finger on the first wrong item.
            m_finger.transform.localPosition = m_items[finish].transform.localPosition;
        }
        else
        {
            m_finger.gameObject.SetActive(false);
        }

        // Rewards are indexed by page. The first reward is always drawn, and the second slot is
        // shown only when two or more rewards exist.
        var rewards = CustomConfig.MemoryRewards[m_pageId].Items;
        UIGetReward.RefreshItem(m_rewardTrans[0], rewards[0]);
        if (rewards.Count > 1)
        {
            UIGetReward.RefreshItem(m_rewardTrans[1], rewards[1]);
        }
        m_rewardTrans[1].gameObject.SetActive(rewards.Count > 1);

        // The "Finish" mark on both slots follows whether the page is finished.
        for (int i = 0; i < m_rewardTrans.Length; ++i)
        {
            var f = m_rewardTrans[i].Find("Finish");
            f.gameObject.SetActive(all);
        }
    }

    /// <summary>
    /// The icon name is the building group's name plus the selected variant plus one, so selection
    /// 0 gives suffix 1. Returns true when the item counts as right. A right item gets its button
    /// disabled; a wrong one gets a click handler.
    /// </summary>
    bool RefreshItem(int index, MemoryMission.Data data, bool allFinished)
    {
        bool finished = false;
        var right = m_items[index].Find("Right");
        var wrong = m_items[index].Find("Wrong");
        var icon = m_items[index].FindChild<UISprite>("Icon");
        var groupId = SingletonClass<BuildingManager>.Singleton.GroupSelect[data.memoryGroup[index].group] + 1;
        var bgd = SingletonClass<BuildingManager>.Singleton.BuildingGroups[data.memoryGroup[index].group];
        icon.spriteName = bgd.name + groupId;
        icon.MakePixelPerfect();

        UIButton btn = m_items[index].GetComponent<UIButton>();
        btn.normalSprite = icon.spriteName;

        // On page 0, item 1 never counts as right from its selection alone. It shows as right only
        // when the whole page is finished.
        bool tutorial = m_pageId == 0 && index == 1;
        if (allFinished || (!tutorial && groupId == data.memoryGroup[index].correctId))
        {
            right.gameObject.SetActive(true);
            wrong.gameObject.SetActive(false);
            btn.enabled = false;
            finished = true;
        }
        else
        {
            right.gameObject.SetActive(false);
            wrong.gameObject.SetActive(true);
            btn.enabled = true;
            // The click handler is set again on every refresh while the item is wrong. The lambda
            // captures this index and data.
            btn.gameObject.AddChildComponentMouseClick(() =>
            {
                OnItemClick(index, data);
            });
        }
        return finished;
    }

    /// <summary>
    /// Logs an analytics event when enabled, closes the popup, and opens the change window for this
    /// item's building group. When the change finishes, ChangeBuildingFinished is called.
    /// </summary>
    void OnItemClick(int index, MemoryMission.Data data)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            GA_Wrapper.AddDesignEvent(string.Format("Memory{0}:GotoChange{1}", data.id, index));
        }
        LoginState.Instance.ClosePopUpWindow();
        var g = SingletonClass<BuildingManager>.Singleton.BuildingGroups[data.memoryGroup[index].group];
        UIChangeBuilding.Pop(g.buidingComponent, () =>
        {
            ChangeBuildingFinished(index, data);
        });
    }

    /// <summary>
    /// Reopens the mission popup on the mission behind this memory, which sets m_pageId and
    /// refreshes. CheckFinish then runs again on that page, and analytics records whether the
    /// choice matched.
    /// </summary>
    void ChangeBuildingFinished(int index, MemoryMission.Data data)
    {
        var w = UIWindowManager.Singleton.GetUIWindow<UIMission>();
        LoginState.Instance.PopUpWindow(w);
        w.OpenMemoryBoard(CastleMissionManager.Singleton.GetMission(data.missionChapter, data.missionId));
        CheckFinish();

        if (GameEnviroment.Instance.EnableGA)
        {
            if (SingletonClass<MemoryMission>.Singleton.IsCorrect(data.id, index))
            {
                GA_Wrapper.AddDesignEvent(string.Format("Memory{0}:SelCorrect{1}", data.id, index));
            }
            else
            {
                GA_Wrapper.AddDesignEvent(string.Format("Memory{0}:SelWrong{1}", data.id, index));
            }
        }
    }

    void OnLeftBtn()
    {
        --m_pageId;
        Refresh();
        Util.PlaySound("Button");
    }

    void OnRightBtn()
    {
        ++m_pageId;
        Refresh();
        Util.PlaySound("Button");
    }

    /// <summary>
    /// Asks MemoryMission whether the current page completes. If it does, it finishes the page's
    /// mission and returns true; otherwise it returns false.
    /// </summary>
    bool CheckFinish()
    {
        if (SingletonClass<MemoryMission>.Singleton.CheckFinish(m_pageId))
        {
            // The callback reads m_pageId when it runs, not when it is created. It records the
            // mission as finished and shows the reward only for a page index within MemoryRewards.
            Action cb = () =>
            {
                UIMissionMissionBoard.finishedMissions.Add(m_openData[m_pageId].missionId);
                if (m_pageId >= 0 && m_pageId < CustomConfig.MemoryRewards.Length)
                {
                    UIGetReward.Show("MemoryPrise-" + Localization.language, CustomConfig.MemoryRewards[m_pageId]);
                }
            };
            CastleMissionManager.Singleton.FinishMission(m_openData[m_pageId].missionId, cb);
            return true;
        }
        else
        {
            return false;
        }
    }
}
