/*
 * In-game pop-up asking whether to abandon the stage, showing progress on each collect target.
 * OnCreate caches four target boards, where board i holds i+1 item slots. OnShow activates the
 * board sized to the stage's target count. Ending the game logs the failure, ends the stage as
 * lost and returns to the map.
 */
using UnityEngine;
using Facebook.Unity;

public class UIQuitGame : UIWindow {
	
	Transform[] m_targetBoards = new Transform[4];
	Transform[,] m_targetItems = new Transform[4, 4];

	public override void OnCreate()
	{
		base.OnCreate();
		
		AddChildComponentMouseClick("PlayOnBtn", OnPlayOnBtn);
		AddChildComponentMouseClick("EndGameBtn", OnEndGameBtn);
		
		Transform targetItem = GetChildComponent<Transform>("TargetItem");
		for (int i = 0; i < 4; i++)
		{
			m_targetBoards[i] = targetItem.GetChild(i);
			// The layout is triangular: board 0 has Item1 and board 3 has Item1 to Item4, so the
			// unused cells of the 4x4 array stay null.
			for (int j = 0; j < i + 1; j++)
			{
				m_targetItems[i, j] = m_targetBoards[i].Find("Item" + (j + 1));
			}
		}
	}
	
	public override void OnShow()
	{
		base.OnShow();
		CameraEffectManager.Singleton.BlurGameArea(true, false, true);

		for (int i = 0; i < m_targetBoards.Length; i++)
		{
			m_targetBoards[i].gameObject.SetActive(false);
		}
		var template = GlobalVars.CurStageData.CollectTargets;		
		// The board index is the target count minus one, so 3 targets use board 2 and its three
		// items. Template targets and the playing stage's targets are paired by position.
		int index = template.Count - 1;
		m_targetBoards[index].gameObject.SetActive(true);

		for (int j = 0; j < template.Count; j++)
		{
			UIGameEnd.RefreshTargetItem(m_targetItems[index, j], GameLogic.Singleton.PlayingStageData.CollectTargets[j], template[j]);
		}
    }

	public override void OnHide()
	{
		base.OnHide();
		CameraEffectManager.Singleton.BlurGameArea(false, false, false);
	}
		
	void OnPlayOnBtn()
	{
		GameState.Instance.ClosePopUpWindow(true, true);
	}

	void OnEndGameBtn()
    {
		int tryTime = DB.GetInt("StageTryTime");
        Debug.Log("MyLog: UIQuitGame_OnEndGameBtn interGaming->false");
        FacebookGameObject.interGaming = false;
        SingletonClass<HudManager>.Instance.ShowLoopBannerBySeconds();
		if (SingletonClass<HudManager>.Instance.mediaFlag != 0) {
			SingletonClass<HudManager>.Instance.ShowInterAd_random (this.GetType ().Name, 30, false);
        }
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal &&  GameEnviroment.Instance.EnableGA)
		{
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Fail:Quit", GlobalVars.CurStageNum));
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Fail,TryTime:{1}", GlobalVars.CurStageNum, tryTime));
			GameStat.GALevelProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Fail);
		}

		// The stage is ended as a loss before the pop-up closes and the map loads; a heart
		// reduction is then reported to notifications.
		GameLogic.Singleton.GameEnd(false);
        GameState.Instance.ClosePopUpWindow(true, true);
        GameState.Instance.BackToMap();

		SingletonClass<AdjustManager>.Singleton.AddCount("life");
		SingletonClass<CastleNotification>.Singleton.OnReduceHeart();
   }
}
