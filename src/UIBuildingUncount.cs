/*
 * Shows the countdown for a building group being unlocked and the gold cost to finish it at once.
 * SetInfo binds the building and reads that cost from the current castle mission matching the
 * group's mission id. Show pops the window at once, whereas ShowInStoryFinish only prepares it and
 * sets a static flag that IsPopStoryFinish later consumes to pop it. OnUpdate refreshes the time
 * and closes the popup at zero, and group 6 also drives FTUE setup and cleanup.
 */
using UnityEngine;

public class UIBuildingUncount : UIWindow
{
	private UILabel m_coinNum = null;
	private UILabel m_time = null;
	
	private Transform m_speedUpTxt = null;
	private Transform m_freeTxt = null;

	private Building m_building;
	private static bool showInStoryFinish = false;

	public override void OnCreate()
	{
		base.OnCreate ();
		m_coinNum = GetChildComponent<UILabel> ("PlusStepCoinTxt");
		m_time = GetChildComponent<UILabel> ("Time");
		
		AddChildComponentMouseClick ("CloseBtn", OnBackKey);
		UIButton speedUpBtn = AddButtonClick ("SpeedUpBtn", OnSpeedUpBtn);
		m_speedUpTxt = speedUpBtn.transform.Find ("SpeedUpTxt");
		m_freeTxt = speedUpBtn.transform.Find ("FreeTxt");
	}
	public override void OnHide ()
	{
		base.OnHide ();
		UIFTUENew newFTUE;
		if (m_building == null)
			return;
		if(m_building.buildingGroup == 6)
		{
			FtueManager.Instance.ClearFtue ();
			newFTUE = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
			newFTUE.HideWindow (true);
		}
	}

	public static void ShowInStoryFinish(Building building)
	{
		SetInfo (building);
		showInStoryFinish = true;

		// Group 6 outside fast story mode sets stage 10001 and loads the map FTUE; OnHide clears
		// that FTUE again.
		if (building.buildingGroup == 6 && !SingletonClass<StoryManager>.Singleton.FastStory)
		{
			FtueManager.Instance.ClearFtue ();
			GlobalVars.CurStageNum = 10001;
			FtueManager.Instance.LoadStageFtue (FtueType.Map);
		}
	}

	public static void Show (Building building)
	{
		UIBuildingUncount window = SetInfo (building);

		LoginState.Instance.PopUpWindow (window);
	}

	public static bool IsPopStoryFinish ()
	{
		if (showInStoryFinish)
		{
			LoginState.Instance.PopUpWindow (UIWindowManager.Singleton.GetUIWindow<UIBuildingUncount> ());
			showInStoryFinish = false;
			return true;
		}
		return false;
	}

	public static UIBuildingUncount SetInfo(Building building)
	{
		UIBuildingUncount window = UIWindowManager.Singleton.GetUIWindow<UIBuildingUncount> ();
		window.m_building = building;
		var group = SingletonClass<BuildingManager>.Singleton.GetUnlockingBuildingGroup (building.buildingGroup);
		foreach (var m in SingletonClass<CastleMissionManager>.Singleton.CurrentMissions)
		{
			// If no current mission matches, the coin label and button texts keep their earlier
			// values.
			if (group.missionId == m.id)
			{
				window.m_coinNum.text = m.clearCDGold.ToString();
				// A zero cost shows FreeTxt instead of SpeedUpTxt.
				window.m_speedUpTxt.gameObject.SetActive(m.clearCDGold != 0);
				window.m_freeTxt.gameObject.SetActive(m.clearCDGold == 0);
				break;
			}
		}
        
		
		return window;
	}

	public override void OnUpdate()
	{
		base.OnUpdate ();
		if (m_building == null) {
			return;
		}
		int secondLeft = SingletonClass<BuildingManager>.Singleton.GetUnlokingRestTime (m_building.buildingGroup);

		m_time.text = Util.GetTimeStrHMS (secondLeft);

		if (secondLeft <= 0) {
			LoginState.Instance.ClosePopUpWindow (true, true);
		}
	}

	public void OnSpeedUpBtn()
	{
		if (m_building.FinishMissionAndUnlockBuilding())
		{
			// Clearing m_building first makes OnHide and OnUpdate skip their work for this
			// building.
			m_building = null;
			LoginState.Instance.ClosePopUpWindow (true, true);
		}
		else
		{
			Util.PlaySound("Button");
		}
	}

	public bool TestSpeedUp()
	{
		// Closes the popup before unlocking, the reverse of OnSpeedUpBtn's order, and leaves
		// m_building set.
		LoginState.Instance.ClosePopUpWindow (true, true);
		return m_building.FinishMissionAndUnlockBuilding ();
	}

}
