/*
 * Drives the map screen: it opens and closes pop-up windows while keeping the HUD, map input, blur
 * and FTUE guides in step, and picks the windows shown after login or on return from a stage. Each
 * Update removes the loading panel on the fourth frame. In Map flow it then runs CheckPopUpWindow,
 * which pops at most one queued window per second once no FTUE, story or other pop-up is active.
 * The back key closes the top pop-up or, if none closes, saves and exits. GotoGame unloads the map
 * before switching to the game state.
 */
using UnityEngine;

// 城堡大厅大厅界面
public class LoginState : State
{
	public static LoginState Instance;

	/// <summary>
	/// Counts Update calls while the loading panel exists; the panel is removed when the count
	/// reaches 4.
	/// </summary>
	protected int m_updateCount = 0;

	// 提醒没体力的窗口
	private UINoMoreHearts m_noMoreHearts;

	// 弹出商店的面板
	private UIStore m_storeUI;

	private GameObject m_loadingPanel;

	// 是否是刚从游戏关卡退出
	public bool backFromGame = false;

	/// <summary>
	/// Time of the last pop-up check that got past the early guards; it throttles CheckPopUpWindow
	/// to once per second.
	/// </summary>
	private float LastCheckPopTime = 0;

	public override void PopUpStoreUI ()
	{
		m_storeUI = UIWindowManager.Singleton.GetUIWindow<UIStore> ();
		m_storeUI.SetTab (UIStore.StoreTab.COIN);
		PopUpSubWindow (m_storeUI);
	}

	public override void PopUpStageInfo ()
	{

	}

	public override void PopUpWindow (UIWindow pWindow)
	{
		if (SingletonClass<HudManager>.Instance != null) {
			SingletonClass<HudManager>.Instance.HideAllItem ();
		}


		#region 弹窗先开启,引导是窗口show出来之后才开始
		// When the current FTUE has a guide for this prefab, a mask window appears at once. The
		// FTUE UI's show callback hides the mask once the guide is up.
		UIWindow ftuemask = null;
		if (FtueManager.Instance != null && FtueManager.Instance.HasFtue ()
			&& FtueManager.Instance.CurrentFtue.HasPopWindowFtue (pWindow.prefabName)) {
			ftuemask = UIWindowManager.Singleton.CreateWindow<UIWindow> ("UIFTUEMask");
			ftuemask.ShowWindow ();
		}
		pWindow.SetShowWindowCallback (delegate {
			if (FtueManager.Instance != null && FtueManager.Instance.HasFtue ()) {
				// Only FTUE items triggered on window open are loaded here; close-triggered items
				// are handled in ClosePopUpWindow.
				var ftueItems = FtueManager.Instance.CurrentFtue.GetWindowFtue (pWindow.prefabName, (int)FtueItem.PopupWindowTriggerType.open);
				if (ftueItems.Count > 0) {
					FtueManager.Instance.ChangeUIParent (true);
					UIFTUENew ftueUI = UIWindowManager.Singleton.GetUIWindow<UIFTUENew> ();
					ftueUI.LoadFtueData (ftueItems);
					ftueUI.SetShowWindowCallback (() => {
						if (ftuemask != null) {
							ftuemask.HideWindow ();
						}
					});
					ftueUI.ShowFTUE ();
				}
			}
		});
		#endregion

		// Map input stays disabled until ClosePopUpWindow finds no sub windows left.
		MapGlobal.MapEnable = false;
		Util.PlaySound ("26UIIn");

		base.PopUpWindow (pWindow);
		// Message boxes also blur the map; ClosePopUpWindow removes the blur for the same type.
		if (pWindow.GetType () == typeof(UIMessageBox)) {
			MapGlobal.Blur (true);
		}
	}

	public override bool ClosePopUpWindow (bool bClose = true, bool bCloseAfterHide = true)
	{
		if (m_popUpWindow != null) {
			if (m_popUpWindow.GetType () == typeof(UIMessageBox)) {
				MapGlobal.Blur (false);
			}
			// The callback runs later, so it captures a local copy; reading the m_popUpWindow
			// field there would give whatever window the field holds by then.
			UIWindow tmpwindow = m_popUpWindow;
			m_popUpWindow.SetHideWindowCallback (() => {
				#region 弹窗先开启,引导是窗口show出来之后才开始
				if (FtueManager.Instance != null && FtueManager.Instance.HasFtue ()) {
					var ftueItems = FtueManager.Instance.CurrentFtue.GetWindowFtue (tmpwindow.prefabName, (int)FtueItem.PopupWindowTriggerType.close);
					if (ftueItems.Count > 0) {
						FtueManager.Instance.ChangeUIParent (true);
						UIFTUENew ftueUI = UIWindowManager.Singleton.GetUIWindow<UIFTUENew> ();
						ftueUI.LoadFtueData (ftueItems);
						ftueUI.ShowFTUE ();
					}
				}
				#endregion
			});
			CameraEffectManager.Singleton.BlurGameArea (false);
			// The HUD restored depends on the flow: map items only in Map flow with no sub windows
			// open, everything hidden in Challenge, Riddle and None flows, and only the main menu
			// otherwise.
			if (SingletonClass<HudManager>.Instance != null) {
				if (GlobalVars.CurAppFlow == TAppFlow.Map) {
					if (SubWindowCount == 0) {
						SingletonClass<HudManager>.Instance.ShowMapItems ();
					}
				} else if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen) {
					SingletonClass<HudManager>.Instance.HideAllItem ();
				} else if (GlobalVars.CurAppFlow == TAppFlow.None) {
					SingletonClass<HudManager>.Instance.HideAllItem ();
				} else if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen) {
					SingletonClass<HudManager>.Instance.HideAllItem ();
				} else {
					SingletonClass<HudManager>.Instance.JustShowMainMenu ();
				}
			}
		}
		if (SubWindowCount == 0) {
			MapGlobal.MapEnable = true;
		}
		// bCloseAfterHide always reaches the base as false, whatever the caller passed. OnBackKey
		// treats a false result as nothing left to close.
		bool result = base.ClosePopUpWindow (bClose, false);
		Util.PlaySound ("27UIOut");
		return result;
	}

	public override void OnCreate ()
	{
		base.OnCreate ();

		// Published for static access, for example from CheckPopUpWindow, DoInitState and
		// _GotoGame.
		Instance = this;



		Instance = this;

		// Null when no LoadingPanel object exists; Update and DoDeInitState check for that.
		this.m_loadingPanel = GameObject.Find ("LoadingPanel");

		SingletonClass<CastleFlyEffectManager>.Singleton.InitInMap ();
	}


	public override void DoInitState ()
	{
		base.DoInitState ();

		if (FtueManager.Instance != null) {
			FtueManager.Instance.LoadStageFtue (FtueType.Map);
		}

		// 开始处理新手流程
		GlobalVars.InvokeStarterStep (StarterStep.ShowLogin);

		CameraEffectManager.Singleton.EndBlurRapid ();
		CapsConfig.Instance.GameSpeed = 1;

		// A pending finish callback runs once, is then cleared, and takes priority over the
		// back-from-game pop-ups.
		if (GameUtil.GameFinishCallBack != null) {
			GameUtil.GameFinishCallBack ();
			GameUtil.GameFinishCallBack = null;
		} else if (backFromGame) {
			// 穿过章节就没有任务
			if (LocalUser.Current.FinishedStageCount > CapsConfig.TotalStageCount) {
				UIMessageBox.Show (Localization.Get ("MissionComplete"), false, null, Localization.Get ("MissionCompleteTitle"));
			} else if (SingletonClass<CastleMissionManager>.Singleton.CurrentChapter == 1) {
				// 其他的章节跳回没有角满星的弹窗
				int star = SingletonClass<UserData>.Singleton.Star;
				var missions = SingletonClass<CastleMissionManager>.Singleton.CurrentMissions;
				// In chapter 1 the mission window opens once if the star total meets at least one
				// current mission's star requirement.
				for (int i = 0; i < missions.Length; i++) {
					if (star >= missions [i].star) {
						Instance.PopUpWindow (UIWindowManager.Singleton.GetUIWindow<UIMission> ());
						break;
					}
				}
			}
		}
		// Reset on every init, so the return-from-game checks apply only to the first init after a
		// stage.
		backFromGame = false;
		MapGlobal.SetMapTouchParam ();
	}

	public override void Update ()
	{
		base.Update ();

		// 在这里, 需要隐藏loading tip
		if (m_loadingPanel != null) {
			this.m_updateCount++;
			// Fires only once: RemoveLoadingPanel clears m_loadingPanel after its delay, so the
			// count keeps rising past 4 until then.
			if (this.m_updateCount == 4) {
				// 移除loading panel
				this.RemoveLoadingPanel ();
			}
		}

		if (GlobalVars.CurAppFlow == TAppFlow.Map) {
			CheckPopUpWindow ();
		}
	}

	public override void DoDeInitState ()
	{
		base.DoDeInitState ();

		// Leaving the state before the fourth update still removes the panel.
		if (m_loadingPanel != null) {
			RemoveLoadingPanel ();
		}
	}

	// --------------------
	protected void RemoveLoadingPanel ()
	{
		// Fades the panel out, then after a delay of 1 on the Timer destroys it, clears the
		// application's loading head and bar references and unloads unused assets.
		m_loadingPanel.GetComponent<TweenAlpha> ().PlayForward ();
		Timer.AddDelayFunc (1, delegate {
			GameObject.Destroy (m_loadingPanel);
			Match3Application.Singleton.m_loadingHead = null;
			Match3Application.Singleton.m_loadingBar = null;
			Resources.UnloadUnusedAssets ();
			m_loadingPanel = null;
		});
	}

	// --------------------
	public override void OnBackKey ()
	{
		base.OnBackKey ();
		// Back is ignored while loading, before the application finishes loading, while the back
		// button is locked, or while a download progress window is open.
		if (GlobalVars.IsLoading) {
			return;
		}
		if (Match3Application.Singleton.LoadingFinished == false) {
			return;
		}
		if (GlobalVars.LockBackButton) {
			return;
		}
		if (m_popUpWindow != null) {
			if (m_popUpWindow.prefabName.Contains ("UIDownloadProgress")) {
				return;
			}
		}

		if (!ClosePopUpWindow ()) {

			// No pop-up was closed, so the back key counts as leaving: data is saved before the
			// ads SDK exit call.
			DB.Save ();

			GlobalVars.Ads.SDKExit ();

			if (GlobalVars.m_curStarterStep == StarterStep.ShowLogin && GameEnviroment.Instance.EnableGA) {
				// The step is shown one-based and zero-padded: a step value of 4 gives
				// "Starter_005_ClickBack".
				string eventID = string.Format ("Starter_{0:D3}_{1}", (int)GlobalVars.m_curStarterStep + 1, "ClickBack");
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent (eventID);
			}
		}
	}


	public void GotoGame ()
	{
		// The state change waits until the loading screen calls back.
		UILoadingGame.ShowLoading (() => {
			_GotoGame ();
		});
	}

	private void _GotoGame ()
	{
		// The flow is switched first; then the HUD and pop-ups are cleared and map resources
		// unloaded before the state change.
		GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
		SingletonClass<HudManager>.Instance.HideAllItem ();
		Instance.CloseAllPopUpWindow ();
		SingletonClass<FeedbackManager>.Singleton.DestroyCurrent ();
		// unload map resource
		MapGlobal.UnloadMap ();
		Resources.UnloadUnusedAssets ();
		CastleApplication.Singleton.ChangeState ((int)StateEnum.Game);
	}


	// 弹出堆栈里面的窗口
	private void CheckPopUpWindow ()
	{
		// 是否正在出FTUE
		if (FtueManager.Instance != null && FtueManager.Instance.HasFtue ()) {
			return;
		}
		// 当前是否有Pop出来的窗口, 如果有不再pop其他窗口
		if (Instance.GetPopUpWindow () != null) {
			return;
		}

		// The timestamp is refreshed only after the FTUE, open pop-up and story checks pass.
		if (Timer.GetSysTimeSinceStartUp () - LastCheckPopTime < 1) {
			return;
		}
		// 是否有剧情在身
		if (!string.IsNullOrEmpty (SingletonClass<StoryManager>.Singleton.CurrentStory)) {
			return;
		}

		// 日常奖励窗口
		CheckDailyRewardPop ();

		LastCheckPopTime = Timer.GetSysTimeSinceStartUp ();

		// At most one queued window is shown per check, so queued windows appear one after another
		// as each is closed.
		if (GlobalVars.InMapNeedPopWindowQueue.Count > 0) {
			PopUpWindow (GlobalVars.InMapNeedPopWindowQueue.Dequeue ());
		}
	}




	//登录之后弹出奖励窗口
	private bool m_isPopedDailyReward;

	/// <summary>
	/// Guards that fail (online but not logged in, stage too low, no map, no playable video) return
	/// without setting the flag, so the check repeats later. Once CanGetDailyReward is reached, the
	/// flag is set whether or not a reward is available, so the window is considered only once per
	/// LoginState.
	/// </summary>
	private bool CheckDailyRewardPop ()
	{
		if (m_isPopedDailyReward) {
			return false;
		}
		//弹出周循环窗口
		//判断网络状态
		if (!GameEnviroment.Instance.OffLineMode && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess) {
			return false;
		}
		// 必须要打到指定关卡之后才弹窗
		if (LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum) {
			return false;
		}
		if (MapGlobal.Instance == null) {
			return false;
		}
		// 必须要有视频缓存可以播放
		if (!GlobalVars.Ads.CanPlayVideo ()) {
			return false;
		}
		//判断当前状态是否可以弹出窗口 比如：当前没有UI界面
		int rewardIndex = 0;
		bool pop = LocalUser.Current.CanGetDailyReward (out rewardIndex);
		Debug.Log ("MyLog: LoginState_CheckDailyRewardPop num " + rewardIndex);
		if (pop) {
			Debug.Log ("弹出窗口");
			GlobalVars.SetPopWindowInMap (UIWindowManager.Singleton.GetUIWindow<UIDailyRewards> ());
			m_isPopedDailyReward = true;
		}
		m_isPopedDailyReward = true;
		return pop;
	}

	private void AskNotificationCancle ()
	{
		if (GameEnviroment.Instance.EnableGA) {
			// The first-time analytics event fires only while the stored value is still 0; cancel
			// then stores 2 and confirm stores 1.
			if (DB.GetInt ("HasAskedFullHeartNotification") == 0) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent ("Notification:FirstCancle");
			}
		}
		DB.SetInt ("HasAskedFullHeartNotification", 2);
	}

	private void AskNotificationConfirm ()
	{
		if (GameEnviroment.Instance.EnableGA) {
			if (DB.GetInt ("HasAskedFullHeartNotification") == 0) {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent ("Notification:FirstConfrim");
			}
		}
		DB.SetInt ("HasAskedFullHeartNotification", 1);
		// Confirm also opens notifications after storing 1.
		SingletonClass<CastleNotification>.Singleton.OpenNotification ();
	}

}
