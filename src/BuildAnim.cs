/*
 * Runs the countdown overlay for a building under construction and turns it into an unlocked
 * building. Update counts time up to `time`. When the countdown ends, UnlockAnimFinished replaces
 * the locked building with the group's prefab and switches the top marker from countdown to
 * finished. A tap here or on a BuildAnimPressArea calls TryUnlock. Before the countdown ends,
 * TryUnlock opens the locked-building panel. After it ends, FinishMissionAndUnlockBuilding closes
 * the matching timed mission, unlocks the group, saves and destroys this overlay. `building` and
 * `finished` are shared by these steps, and `building` must be set, as
 * BuildingLocked.LoadUnlockAnim does, before Update can finish the countdown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TiledMap;

[AddComponentMenu("Game/BuildAnim")]
public class BuildAnim : PressableObject {
    /// <summary>
    /// Countdown length in seconds, compared against m_time, which holds the seconds this component
    /// has been updating.
    /// </summary>
    [NonSerialized] public float time = 0;
    [NonSerialized] public bool finished;
    /// <summary>
    /// Points to the locked building until UnlockAnimFinished runs, and after that to the unlocked
    /// building that replaced it.
    /// </summary>
    [NonSerialized] public Building building;

    public Text timeLabel;
    public Animator animator;
    public UnitGroup boards;
    public MapUnit top;
    public BuildAnimPressArea[] pressArea;
    
    private float m_time;
    private Transform m_finishedTrans;
    private Transform m_timeTrans;

	private void Start()
	{
		// Gives each press area a back-reference so taps on it reach TryUnlock; null entries are
		// skipped.
		if (pressArea != null)
		{
			for (int i = 0; i < pressArea.Length; ++i)
			{
				if (pressArea[i] != null)
				{
					pressArea[i].buildAnim = this;
				}
			}
		}
	}

    private void OnDestroy()
    {
        base.OnDestroy();
        // The board group and the top map unit are torn down along with this object.
        boards.Destroy();
        Destroy(top.gameObject);
    }

    public void Reset()
    {
        top.gameObject.SetActive(false);
        if (CustomConfig.BuildingDepth45)
        {
            ResetDepth(MapGlobal.MainMap);
        }
        else
        {
            ResetDepth(0);
        }
        // Every board image is made fully transparent (alpha 0).
        for (int i = 0; i < boards.units.Count; ++i)
        {
            boards.units[i].GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }
    }

    protected override void Init()
    {
        finished = false;
        m_timeTrans = transform.Find("Body/Top/Time");
        m_finishedTrans = transform.Find("Body/Top/Finished");
        m_timeTrans.gameObject.SetActive(true);
        m_finishedTrans.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (finished == true)
        {
            return;
        }

        // The check is strictly greater, so with time = 60 the countdown finishes on the first
        // frame after 60 seconds. At 12.7 seconds the label shows (int)(60 - 12.7) = 47 seconds.
        m_time += Time.deltaTime;
        if (m_time > time)
        {
            finished = true;
            UnlockAnimFinished();
            m_timeTrans.gameObject.SetActive(false);
            m_finishedTrans.gameObject.SetActive(true);
            return;
        }

        if (timeLabel != null)
        {
            int seconds = (int)(time - m_time);
            timeLabel.text = Util.GetTimeStrHMS(seconds);
        }
    }

    protected override bool OnTapImpl()
    {
        TryUnlock();
        return true;
    }

    public void TryUnlock()
    {
        if (finished == true)
        {
            FinishMissionAndUnlockBuilding();
            return;
        }

        // The cast only runs while unfinished, when `building` is still the BuildingLocked that
        // created this overlay.
        UIBuildingUncount.Show((BuildingLocked)building);
    }

    public bool FinishMissionAndUnlockBuilding()
    {
        BuildingManager.UnlockingBuildingGroup unlockBuildingGroup = SingletonClass<BuildingManager>.Singleton.GetUnlockingBuildingGroup(building.buildingGroup);
        CastleMissionManager.Mission[] missions = SingletonClass<CastleMissionManager>.Singleton.CurrentMissions;
        for (int i = 0; i < missions.Length; ++i)
        {
            CastleMissionManager.Mission mission = missions[i];
            if (unlockBuildingGroup.missionId == mission.id)
            {
                if (finished)
                {
                    _FinishMissionAndUnlockBuilding(unlockBuildingGroup.missionId);
                    return true;
                }

                // A cost of 0 never calls ConsumeCoins; otherwise the coins must be taken before
                // the skip goes ahead. If the payment fails, the store opens, the search stops and
                // false is returned.
                if (mission.clearCDGold == 0 || PaymentManager.GetInstance().ConsumeCoins(mission.clearCDGold))
                {
                    // Swaps in the unlocked building now, because a paid skip arrives before
                    // Update has done it.
                    UnlockAnimFinished();
                    _FinishMissionAndUnlockBuilding(unlockBuildingGroup.missionId);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", mission.clearCDGold, "Mission", "FinishTimeMission");
                    }
                    return true;
                }
                else
                {
                    UIStore.Show("UnlockBuilding");
                    break;
                }
            }
        }
        return false;
    }

    void _FinishMissionAndUnlockBuilding(int missionId)
    {
        SingletonClass<CastleMissionManager>.Singleton.FinishTimedMission(missionId);
        UIMissionMissionBoard.finishedMissions.Add(missionId);
        SingletonClass<BuildingManager>.Singleton.UnlockBuildingGroup(building.buildingGroup);
        SingletonClass<BuildingManager>.Singleton.UnlockBuilding(building.buildingGroup, 0);
        // Unity defers the destroy to the end of the frame, so the save and the part activation
        // below still run.
        Destroy(gameObject);
        SingletonClass<BuildingManager>.Singleton.SaveData();
        building.SetBuildingPartsActive(true);
    }
    
    void UnlockAnimFinished()
    {
        // Resets the group's chosen style to 0, so the prefab loaded next is that style.
        SingletonClass<BuildingManager>.Singleton.GroupSelect[building.buildingGroup] = 0;
        GameObject go = Util.LoadBuildingPrefab(building.buildingGroup, building.gameObject);
        go.transform.localScale = Vector3.one;
        building.Destroy();
        finished = true;
        building = go.GetComponent<Building>();
        building.buildAnim = this;
        // The new building's parts stay hidden behind the overlay until
        // _FinishMissionAndUnlockBuilding shows them.
        building.SetBuildingPartsActive(false);
        SingletonClass<BuildingManager>.Singleton.BuildingGroups[building.buildingGroup].buidingComponent = building;
    }

    public override void ResetDepth(int offset = 0)
    {
        // The offset argument is ignored; the boards are sorted by this object's local y,
        // truncated to an int.
        boards.ResetDepth((int)transform.localPosition.y);
    }
}
