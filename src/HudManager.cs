/*
 * Builds and drives an NGUI heads-up display. The constructor instantiates the UIHud prefab under
 * the center anchor, caches its corner panels, labels and buttons, and wires click handlers.
 * Callers then switch which corner groups are visible, and Update animates the coin counter and
 * throttles the heart timer. Reward methods fly coin, star and item icons into the HUD and credit
 * coins or stars when the first icon lands. A gift-package section picks the first configured
 * package that passes its checks and keeps its id, pop time and bought list in DB, while the ad
 * section reads a media flag once from an Android Java bridge and gates banner, interstitial,
 * native and video calls on that flag and on random rolls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;

public class HudManager : SingletonClass<HudManager>
{
	public bool m_bShowMainMenu;
	public bool IsMainMuneShowingExtend;

	private GameObject mUIObject;

	private TweenPosition m_topLeft;
	private TweenPosition m_topRight;

	private TweenPosition m_bottomLeft;
	private TweenPosition m_bottomRight;

	private Transform m_heartBoard;
	private Transform m_coinBoard;
	private UILabel m_starNum;
	private UILabel m_coinNum;
	private UILabel m_heartTime;
	private UILabel m_heartNum;
	private UILabel m_stageNum;
	private UISprite m_heartImage;
	private Animation m_starImage;
	private Animation m_coinImage;
	private Transform m_playBtn;
	private Transform m_testBtn;
	private Transform m_videoBtn;
	private Transform m_missionBtn;
	/// <summary>
	/// Time of the last heart refresh, in Timer.GetSysTimeSinceStartUp seconds; RefreshHeart skips
	/// its work until one second has passed since this value.
	/// </summary>
	private float m_lastRefreshTime;

	/// <summary>
	/// m_nextCoinNum is the coin total the label moves toward and is set from LocalUser in
	/// RefreshMenu; m_curCoinNum is the value currently shown, which Update steps toward the
	/// target.
	/// </summary>
	private int m_nextCoinNum;
	private int m_curCoinNum;
	private float m_coinTime;

	private Transform m_giftBtn;

	private UILabel m_giftCountDown;
	/// <summary>
	/// Countdown shown on the gift button; RefreshGiftRemainingTime takes one second off per call,
	/// at most once per second as tracked by m_lastGiftRefreshTime.
	/// </summary>
	private TimeSpan m_giftRemainingTime;
	private float m_lastGiftRefreshTime;
	private Transform m_hudResEffect;
	List<GameObject> m_hudResEffects = new List<GameObject>();

	/// <summary>
	/// Gates the gift button: while false, OnGiftBtn ignores clicks, CheckGiftPackagePop queues no
	/// popup and RefreshGiftPackageBtn keeps the button hidden.
	/// </summary>
	bool show_flag = false;

	// 配置广告策略数据
	public int triggerAdStrategyCnt = 0;
	/// <summary>
	/// triggerAdStrategyCnt makes SetAdStrategy run its body once; mediaFlag holds the bridge's
	/// getMediaFlag result, and zero makes GetAdStrategy report banner load and hide as off.
	/// </summary>
	public int mediaFlag = 0;
	/// <summary>
	/// Static flag set true in SetAdStrategy when the banner strategy is on;
	/// ShowLoopBannerBySeconds calls ShowLoadBanner only while it is false.
	/// </summary>
	public static bool interGame = false;

	public HudManager()
	{
		// If NGUIRootUI/CenterAnchor is not found, root is null and the constructor throws when it
		// parents the prefab. The order below matters: every lookup searches the instantiated
		// prefab, and the refresh calls write into labels, so they must run after the finds that
		// assign those labels.
		GameObject root = GameObject.Find("NGUIRootUI/CenterAnchor");
		GameObject tempLeftObject = Resources.Load("UIPrefab/UIHud") as GameObject;
		mUIObject = UnityEngine.Object.Instantiate(tempLeftObject);
		mUIObject.transform.parent = root.transform;
		mUIObject.transform.localPosition = new Vector3(0, 0, 0);
		mUIObject.transform.localScale = new Vector3(1, 1, 1);
		mUIObject.name = "UIHud";

		m_topLeft = GetChildComponent<TweenPosition>("TopLeft");
		m_topRight = GetChildComponent<TweenPosition>("TopRight");

		m_bottomLeft = GetChildComponent<TweenPosition>("BottomLeft");
		m_bottomRight = GetChildComponent<TweenPosition>("BottomRight");

		// TopRight
		m_starNum = m_topRight.transform.FindChild<UILabel>("StarBoard/StarNum");
		// TopLeft
		// Heart
		m_heartBoard = m_topLeft.transform.Find("HeartBoard");
		m_heartTime = m_heartBoard.FindChild<UILabel>("HeartTime");
		m_heartNum = m_heartBoard.FindChild<UILabel>("HeartNum");
		// Coin
		m_coinBoard = m_topLeft.transform.Find("CoinBoard");
		m_coinNum = m_coinBoard.FindChild<UILabel>("CoinNum");
		// BottomRight
		m_playBtn = m_bottomRight.transform.Find("PlayBtn");
		m_stageNum = m_playBtn.transform.FindChild<UILabel>("StageNum");

		m_heartImage = m_heartBoard.FindChild<UISprite>("HeartImage");
		m_starImage = m_topRight.transform.FindChild<Animation>("StarBoard/StarImage");
		m_coinImage = m_coinBoard.FindChild<Animation>("CoinImage");
		m_hudResEffect = m_coinBoard.Find("HudResEffect");
		// Mission
		m_missionBtn = AddChildComponentMouseClick("MissionBtn", OnMissionBtn);
		// Add delegate handler
		AddChildComponentMouseClick("PlayBtn", OnPlayBtn);
		AddChildComponentMouseClick("AddHeartBtn", OnAddHeartBtn);
		AddChildComponentMouseClick("AddCoinBtn", OnAddCoinBtn);
		AddChildComponentMouseClick("SettingBtn", OnSettingBtn);
		m_testBtn = AddChildComponentMouseClick("TestBtn", OnTestBtn);
		m_videoBtn = AddChildComponentMouseClick("VideoAdsBtn", OnVideoAdsBtn);
		// RefreshTestBtn also triggers SetAdStrategy, so the bridge's media flag is read while the
		// HUD is being built.
		RefreshTestBtn();
		// Refresh
		m_nextCoinNum = LocalUser.Current.Coins;
		m_curCoinNum = LocalUser.Current.Coins;
		RefreshMenu();
		RefreshVideoAdsBtn();
		RefreshHeart(true);

		// Only the two top tweens are rewound to their start pose here; the bottom groups keep the
		// pose the prefab gives them.
		m_topLeft.ResetToBeginning();
		m_topRight.ResetToBeginning();

		// The gift button is looked up after the other refreshes. RefreshGiftPackageBtn must
		// follow this assignment because it toggles m_giftBtn.
		m_giftBtn = AddChildComponentMouseClick("GiftBtn", OnGiftBtn);
		m_giftCountDown = m_giftBtn.GetComponentInChildren<UILabel>(true);
		RefreshGiftPackageBtn();
	}

	public void RefreshTestBtn()
	{
		// The test button is visible only when dev mode is open on mobile; the ad strategy setup
		// below is attempted on each call, and the counter keeps it to a single run.
		m_testBtn.gameObject.SetActive(GameEnviroment.Instance.OpenDevModeOnMobile);
		Debug.Log("MyLog: HudManager");
		Debug.Log("MyLog: HudManager_RefreshTestBtn Call SetAdStrategy");
		SetAdStrategy();
	}

	/// <summary>
	/// Finds a descendant by name anywhere under the HUD root, attaches the click callback and
	/// returns its Transform so callers can keep a reference.
	/// </summary>
	public Transform AddChildComponentMouseClick(string componentName, EventDelegate.Callback callback)
	{
		Transform component = UIToolkits.FindChild(mUIObject.transform, componentName);
		UIToolkits.AddChildComponentMouseClick(component.gameObject, callback);
		return component;
	}

	public T GetChildComponent<T>(string componentName) where T : Component
	{
		return UIToolkits.FindComponent<T>(mUIObject.transform, componentName);
	}

	/// <summary>
	/// On an NGUI TweenPosition, PlayForward moves a corner group to its tween's end pose and
	/// PlayReverse moves it back to the start; this method and the ones after it choose a mix of
	/// the two and then refresh the labels.
	/// </summary>
	public void HideAllItem()
	{
		m_topLeft.PlayReverse();
		m_topRight.PlayReverse();
		m_bottomLeft.PlayReverse();
		m_bottomRight.PlayReverse();
		RefreshMenu();
	}

	public void ShowMapItems()
	{
		m_topLeft.PlayForward();
		m_topRight.PlayForward();
		m_bottomLeft.PlayForward();
		m_bottomRight.PlayForward();
		RefreshMenu();
		RefreshVideoAdsBtn();
		RefreshGiftPackageBtn();
	}

	/// <summary>
	/// Brings in the top resource boards, withdraws both bottom groups and hides the video-ad
	/// button, whatever RefreshVideoAdsBtn last decided.
	/// </summary>
	public void ShowRes()
	{
		m_topLeft.PlayForward();
		m_topRight.PlayForward();
		m_bottomLeft.PlayReverse();
		m_bottomRight.PlayReverse();
		RefreshMenu();
		m_videoBtn.gameObject.SetActive(false);
	}

	public void JustShowMainMenu()
	{
		m_topLeft.PlayReverse();
		m_topRight.PlayReverse();
		m_bottomLeft.PlayForward();
		m_bottomRight.PlayForward();
		RefreshMenu();
	}

	public void ShowMissionBtn()
	{
		m_bottomLeft.PlayForward();
	}

	public void HideMissionBtn()
	{
		m_bottomLeft.PlayReverse();
	}

	public void ShowStageBtn()
	{
		m_bottomRight.PlayForward();
	}

	/// <summary>
	/// Each call refreshes the heart board (RefreshHeart throttles itself to once a second) and
	/// moves the displayed coin count one step toward the target.
	/// </summary>
	public void Update()
	{
		RefreshHeart();
		if (m_curCoinNum != m_nextCoinNum)
		{
			// Step size grows with the gap: 789 above 2000, 71 above 200, 7 above 20, otherwise 1.
			// Each step is smaller than the gap that selects it, so the count never passes the
			// target. For example, a gap of 201 closes as 201, 130, 123, … 25, 18, then by ones.
			int add = 1;
			if (Math.Abs(m_curCoinNum - m_nextCoinNum) > 2000)
			{
				add = 789;
			}
			else if (Math.Abs(m_curCoinNum - m_nextCoinNum) > 200)
			{
				add = 71;
			}
			else if (Math.Abs(m_curCoinNum - m_nextCoinNum) > 20)
			{
				add = 7;
			}

			// Only one of these two branches fires per call, because the step never overshoots.
			if (m_curCoinNum < m_nextCoinNum)
			{
				m_curCoinNum += add;
			}
			if (m_curCoinNum > m_nextCoinNum)
			{
				m_curCoinNum -= add;
			}

			m_coinNum.text = m_curCoinNum.ToString();
		}
	}

	public void SubmitRewards(string type, string name)
	{
	}

	/// <summary>
	/// Sends every reward from the same source by filling one Transform slot per reward entry and
	/// delegating to the array overload.
	/// </summary>
	public void PlayFlyRewards(GameRewards rewards, Transform trans, Action endCb = null, float goldDelayTime = 0.6f)
	{
		Transform[] _Trans = new Transform[rewards.Items.Count];
		for (int i = 0; i < _Trans.Length; i++)
		{
			_Trans[i] = trans;
		}
		PlayFlyRewards(rewards, _Trans, endCb, goldDelayTime);
	}

	/// <summary>
	/// Gold entries fly coins through PlayFlyEffect, which credits the coins on landing. Item
	/// entries are added to the inventory at once and then flown to the play button. The trans
	/// array is indexed by reward position, so it needs at least rewards.Items.Count entries.
	/// </summary>
	public void PlayFlyRewards(GameRewards rewards, Transform[] trans, Action endCb = null, float goldDelayTime = 0.6f)
	{
		List<PurchasedItem> items = new List<PurchasedItem>();
		List<Transform> froms = new List<Transform>();
		List<int> nums = new List<int>();
		// end1 tracks the coin flight and end2 the item flight. Each completion sets its own flag
		// and calls endCb only if the other flag is already set, so endCb runs after whichever
		// finishes second. With neither gold nor item entries, endCb is not called.
		var end1 = true;
		var end2 = false;
		for (int i = 0; i < rewards.Items.Count; i++)
		{
			switch (rewards.Items[i].Type)
			{
				case GameRewardType.Gold:
					end1 = false;
					SingletonClass<HudManager>.Instance.PlayFlyEffect(HudFlyEffect.Coin, trans[i], rewards.Items[i].Value,
                    delegate ()
                    {
                        end1 = true;
                        if (end2)
                        {
                            if (endCb != null)
                            {
                                endCb.Invoke();
                            }
                        }
                    });
					break;
				case GameRewardType.Item:
					items.Add(rewards.Items[i].ItemId);
					froms.Add(trans[i]);
					nums.Add(rewards.Items[i].Value);
					GameUserItemManager.Instance.AddItem(rewards.Items[i]);
					break;
			}
		}
		if (items.Count > 0)
		{
			m_bottomRight.PlayForward();
			// The item flight starts 0.3 seconds after the bottom-right group begins moving in, so
			// the icons head for a play button whose panel is already on its way into place.
			Timer.AddDelayFunc(0.3f, delegate ()
			{
				PlayFlyItems(items, froms, nums, () =>
				{
					end2 = true;
					if (end1)
					{
						if (endCb != null)
						{
							endCb.Invoke();
						}
					}
				});
			});
		}
		else
		{
			// With no item flight, setting end2 now lets the coin callback, which fires later from
			// a timer, invoke endCb on its own.
			end2 = true;
		}
	}

	/// <summary>
	/// Same flow as PlayFlyRewards, except the number of flying icons per item is capped at
	/// maxCount while the full Value still goes to the inventory. For example, Value 12 with
	/// maxCount 5 flies 5 icons and grants 12.
	/// </summary>
	public void PlayFlyRewardsWithCountLimit(GameRewards rewards, Transform[] trans, int maxCount, Action endCb = null, float goldDelayTime = 0.6f)
	{
		List<PurchasedItem> items = new List<PurchasedItem>();
		List<Transform> froms = new List<Transform>();
		List<int> nums = new List<int>();
		var end1 = true;
		var end2 = false;
		for (int i = 0; i < rewards.Items.Count; i++)
		{
			switch (rewards.Items[i].Type)
			{
				case GameRewardType.Gold:
					end1 = false;
					SingletonClass<HudManager>.Instance.PlayFlyEffect(HudFlyEffect.Coin, trans[i], rewards.Items[i].Value,
                    delegate ()
                    {
                        end1 = true;
                        if (end2)
                        {
                            if (endCb != null)
                            {
                                endCb.Invoke();
                            }
                        }
                    });
					break;
				case GameRewardType.Item:
					items.Add(rewards.Items[i].ItemId);
					froms.Add(trans[i]);
					nums.Add(rewards.Items[i].Value <= maxCount ? rewards.Items[i].Value : maxCount);
					GameUserItemManager.Instance.AddItem(rewards.Items[i]);
					break;
			}
		}
		if (items.Count > 0)
		{
			m_bottomRight.PlayForward();
			Timer.AddDelayFunc(0.3f, delegate ()
			{
				PlayFlyItems(items, froms, nums, () =>
				{
					end2 = true;
					if (end1)
					{
						if (endCb != null)
						{
							endCb.Invoke();
						}
					}
				});
			});
		}
		else
		{
			end2 = true;
		}
	}


	/// <summary>
	/// Expects non-empty lists of equal length. Only the first item carries endCb, so completion is
	/// tied to that item's first landing, not to every icon.
	/// </summary>
	public void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
	{
		FlyItem(items[0], froms[0], nums[0], endCb);
		for (int i = 1; i < items.Count; i++)
		{
			FlyItem(items[i], froms[i], nums[i], null);
		}
	}
	//飞出一个
	public void FlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        // Start is the source's screen position and end is the play button's, both computed
        // through the current popup window's camera.
        Camera cameraUI = LoginState.Instance.GetPopUpWindow().CurCamera;
		Vector2 startPos = GameUtil.GetUIObjectScreenPos(from, cameraUI);
		int desX = BaseApplication.BaseSingleton.Width / 2;
		Vector2 endPos = GameUtil.GetUIObjectScreenPos(m_bottomRight.transform.Find("PlayBtn"), cameraUI); ;
		float scaleX = 1.0f;
		float scaleY = 150.0f;
		// One attractor per icon. Each starts with vertical speed 150 and a horizontal speed that
		// grows by 20 per icon (icon 0 at -150, icon 2 at -190), then waits a random 0.2 to 0.4
		// seconds before the pull toward the play button begins. With num at zero nothing flies
		// and endCb never runs.
		for (int i = 0; i < num; i++)
        {
			CastleFlyEffectManager.CastleFlyAttractor attractor = new CastleFlyEffectManager.CastleFlyAttractor();

			attractor.fromPos = startPos;
			attractor.attractorPos = endPos;
			attractor.attractorAcc = 200f;
			attractor.gravity = new Vector2(0, 30.0f);
			attractor.startTime = Time.realtimeSinceStartup;
			attractor.startAttractWaitTime = UnityEngine.Random.Range(0.2f, 0.4f);
			attractor.startSpeed = new Vector2((-150.0f - 20.0f * i) * scaleX, scaleY);

			// Every icon that lands replays the play-button bounce; endCb runs once, when the first
			// icon of this item lands.
			CastleFlyEffectManager.Singleton.AddFlyEffectWithAttractor(attractor, EffectSprite.UIBoardSpriteOnUI, item.ToString(), () =>
			{
				// Each landing restarts the play button's scale tween and plays it back when it
				// finishes; EventDelegate.Set replaces the finished handler instead of adding one,
				// so repeated landings don't stack handlers.
				TweenScale ts = m_playBtn.GetComponent<TweenScale>();
				ts.ResetToBeginning();
				ts.PlayForward();
				EventDelegate.Set(ts.onFinished, () =>
				{
					ts.PlayReverse();
				});
				if (endCb != null)
				{
					Action once = endCb;
					endCb = null;
					once.Invoke();
				}
			});
            CastleFlyEffectManager.Singleton.AddFlyPartileWithAttractor(attractor, "CoinsFly", null);
		}
	}

	public void OnQuitClicked()
	{
	}

	/// <summary>
	/// The coin label is set straight to the stored total while m_curCoinNum keeps its old value.
	/// If the two differ, the next Update rewrites the label with the stepped value.
	/// </summary>
	public void RefreshMenu()
	{
		m_nextCoinNum = LocalUser.Current.Coins;

		m_starNum.text = UserData.Singleton.Star.ToString();
		m_coinNum.text = LocalUser.Current.Coins.ToString();
		m_stageNum.text = LocalUser.Current.StageAvailableCount.ToString();
		// Once every stage is finished, the play button shows no number.
		if (LocalUser.Current.FinishedStageCount >= CapsConfig.TotalStageCount)
		{
			m_stageNum.text = string.Empty;
		}
	}

	/// <summary>
	/// Without force, this runs at most once per second of Timer.GetSysTimeSinceStartUp time; the
	/// constructor forces the first run.
	/// </summary>
	public void RefreshHeart(bool force = false)
	{
		if (!force && Timer.GetSysTimeSinceStartUp() - m_lastRefreshTime < 1.0f)
		{
			return;
		}

		m_heartNum.text = HeartManager.HeartCount.ToString();
		HeartManager.RefreshHeart();

		m_lastRefreshTime = Timer.GetSysTimeSinceStartUp();

		// At or above the maximum, the timer label shows a fixed max text instead of a countdown.
		if (HeartManager.HeartCount >= HeartManager.MaxHeartCount)
		{
			m_heartTime.text = "最大值";
		}
		else
		{
			// Seconds until the next heart are the interval minus the time since the last heart
			// time. For example, an interval of 1800 with 600 seconds elapsed leaves 1200, which
			// Util.GetTimeStrMS formats.
			int timeLeft = HeartManager.GetHeartInterval() - (int)(GlobalVars.TimeUtcNow - HeartManager.GetHeartTime).TotalSeconds;
			m_heartTime.text = Util.GetTimeStrMS(timeLeft);
		}
	}

	/// <summary>
	/// Shows the video button at most once per calendar day. The date saved by OnVideoAdsBtn is
	/// compared as a short date string with today's, and a missing key counts as not yet watched.
	/// </summary>
	private void RefreshVideoAdsBtn()
	{
		if (GlobalVars.Ads.CanPlayVideo())
		{
			if (!DB.HasKey("HudVideoAdsDate"))
			{
				m_videoBtn.gameObject.SetActive(true);
			}
			else
			{
				string date = DB.GetString("HudVideoAdsDate");
				string today = Util.Now().ToShortDateString();
				m_videoBtn.gameObject.SetActive(today != date);
			}
		}
		else
		{
			m_videoBtn.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// This handler and OnPlayBtn, OnAddHeartBtn, OnAddCoinBtn and OnSettingBtn return early while
	/// any popup window is open, so no second window is stacked on it.
	/// </summary>
	private void OnMissionBtn()
	{
		if (CastleApplication.Singleton.mCurGameState.GetPopUpWindow() != null)
		{
			return;
		}
		CastleApplication.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
	}

	public void OnPlayBtn()
	{
		Debug.Log("MyLog: HudManager_OnPlayBtn");
		// The interstitial roll happens before the popup check, so it runs even when a window is
		// already open. Overload resolution picks the two-argument ShowInterAd, with percent 20.
		SingletonClass<HudManager>.Instance.ShowInterAd(GetType().Name, 20);

		if (CastleApplication.Singleton.mCurGameState.GetPopUpWindow() != null)
		{
			return;
		}

		if (LocalUser.Current.FinishedStageCount >= CapsConfig.TotalStageCount)
		{
			UIMessageBox2.ShowMiddleLayout("UIMessageTitle", "StageClearTip", "UIBtnOK", null);
		}
		else
		{
			SingletonClass<HudManager>.Instance.HideAllItem();
			// The next available stage becomes the current stage on the user and in GlobalVars
			// before the stage info window opens.
			LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
			GlobalVars.CurStageNum = LocalUser.Current.CurStageNum;
			UIStageInfo.Show();
		}
	}

	private void OnAddHeartBtn()
	{
		if (CastleApplication.Singleton.mCurGameState.GetPopUpWindow() != null)
		{
			return;
		}

		if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
		{
			// The window is offered only below the maximum, and the gotoGame flag is cleared
			// before it is shown.
			UINoMoreHearts.gotoGame = false;
			CastleApplication.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
		}
	}

	private void OnAddCoinBtn()
	{
		if (CastleApplication.Singleton.mCurGameState.GetPopUpWindow() != null)
		{
			return;
		}

		// The store comes from GameState during challenge or normal game flow, and from LoginState
		// otherwise.
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			GameState.Instance.PopUpStoreUI();
		}
		else
		{
			LoginState.Instance.PopUpStoreUI();
		}
	}

	private void OnSettingBtn()
	{
		if (CastleApplication.Singleton.mCurGameState.GetPopUpWindow() != null)
		{
			return;
		}
		CastleApplication.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISetting>());
	}

	private void OnTestBtn()
	{
		var uiTest = UIWindowManager.Singleton.GetUIWindow<UITest>();
		// Toggles the test window without the popup check the other handlers make.
		uiTest.Visible = !uiTest.Visible;
	}

	public Transform GetStarTrans()
	{
		return m_starImage.transform;
	}

	public Transform GetMissionBtnTrans()
	{
		return m_missionBtn;
	}

	/// <summary>
	/// Shows a reduced total without changing the stored stars; the next RefreshMenu puts the real
	/// total back.
	/// </summary>
	public void ShowReduceStarNum(int num)
	{
		m_starNum.text = (UserData.Singleton.Star - num).ToString();
	}

    /// <summary>
    /// Maps an effect kind to its target icon, prefab, sounds, icon count and credit callback, then
    /// hands off to the array overload. The credit runs when the first icon lands and cb runs when
    /// the last one does.
    /// </summary>
    public void PlayFlyEffect(HudFlyEffect effect, Transform from, int addnum, Action cb)
    {
		Camera cameraUI = GlobalVars.cameraUI.GetComponent<Camera>();
        int count = 0;
        Animation effectTarget = null;
        Transform to = null;
        Action callback = null;

        string[] spriteParam = new string[5];
        switch (effect)
        {
            case HudFlyEffect.Coin:
                to = m_coinImage.transform;
                effectTarget = m_coinImage;
                spriteParam[0] = "Effects/CollectGoldEffect-StageClear";
                // Coin icon count up to 50 is the integer square root, at least 1: 30 gives 5 and
                // 0 gives 1. Above 50 it is 7 (the integer root of 50) plus one per division by 5
                // needed to reach 50 or less. For example, 1000 becomes 200 and then 40, giving 9.
                int a = addnum;
                if (a > 50)
                {
                    for (; a > 50; a = a / 5)
                    {
                        count++;
                    }
                    count = count + (int)Mathf.Sqrt(50);
                }
                else
                {
                    count = Math.Max((int)Mathf.Sqrt(addnum), 1);
                }

                // Coins are credited through PaymentManager and then shown by RefreshMenu, so the
                // HUD total changes when the first coin lands, not when the effect starts.
                callback = delegate ()
                {
                    PaymentManager.GetInstance().AddCoins(addnum);
                    RefreshMenu();
				// GA Event
				if (GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", addnum, "Level", "Level");
				}
			};

                spriteParam[1] = "HUD-Coin-In";
                spriteParam[2] = "31CoinFly";
                spriteParam[3] = "32CoinFlyEnd";
                spriteParam[4] = "UIStarFall";
                break;
            case HudFlyEffect.Heart:
                to = m_heartImage.transform;
                // Hearts fly one icon each, with no credit callback and no target animation.
                count = addnum;
                break;
            case HudFlyEffect.Star:
                to = m_starImage.transform;
                effectTarget = m_starImage;
                spriteParam[0] = "Effects/CollectStarEffect-StageClear";
                // Stars fly one icon each, and the star total rises when the first icon lands.
                count = addnum;
                callback = delegate
                {
                    UserData.Singleton.Star = UserData.Singleton.Star + addnum;
                    RefreshMenu();
                };
                spriteParam[1] = "HUD-Star-In";
                spriteParam[2] = "31StarFly";
                spriteParam[3] = "31StarFlyEnd";
                spriteParam[4] = "UIStarFall";
                break;
            default:
                break;
        }
        PlayFlyEffect(spriteParam, effectTarget, from, to, count, callback, cb);
    }

    /// <summary>
    /// Launches flyCount copies 0.2 seconds apart; for example, 9 copies put the last launch at 1.6
    /// s. In spriteParam, entry 0 is the prefab path, 2 the launch sound, 3 the landing sound and 4
    /// the clip replayed on effectTarget. firstCb runs when copy 0 lands and endCb when the last
    /// lands; with flyCount 0 neither runs.
    /// </summary>
    public void PlayFlyEffect(string[] spriteParam, Animation effectTarget, Transform from, Transform to, int flyCount,
        Action firstCb, Action endCb)
    {
        for (int i = 0; i < flyCount; i++)
        {
            // index copies i so each delayed closure keeps its own position rather than the loop's
            // final value.
            var index = i;
            Timer.AddDelayFunc(0.2f * i, delegate
            {
                // The source object is hidden when the last copy launches.
                if (index == flyCount - 1)
                {
                    from.gameObject.SetActive(false);
                }

                if (!string.IsNullOrEmpty(spriteParam[2]))
                {
                    Util.PlaySound(spriteParam[2]);
                }

                var obj = Util.LoadPrefabAtParent(spriteParam[0], mUIObject.transform);
                obj.transform.localPosition = Vector3.one;
                var hudFly = obj.GetComponent<HudFly>();
                hudFly.SetTp(from, to);
                EventDelegate.Set(hudFly.tp.onFinished, delegate
                {
                    if (!string.IsNullOrEmpty(spriteParam[3]))
                    {
                        Util.PlaySound(spriteParam[3]);
                    }

                    // Rewinds the landing clip to time 0 and samples it, so a replay starts from
                    // the first frame even while it is still playing. Each fly object is destroyed
                    // on arrival.
                    effectTarget[spriteParam[4]].time = 0;
                    effectTarget.Sample();
                    effectTarget.Play();
                    UnityEngine.Object.Destroy(hudFly.gameObject);
                    if (index == 0 && firstCb != null)
                    {
                        firstCb.Invoke();
                    }

                    if (index == flyCount - 1 && endCb != null)
                    {
                        endCb.Invoke();
                    }
                });
            });
        }
    }

    /// <summary>
    /// Copies fly from the HUD star icon to dest, 0.2 seconds apart. hitCb runs on every landing
    /// and cb only on the last.
    /// </summary>
    public void PlayFlyStarToDest(Transform dest, int flyCount, Action hitCb, Action cb)
    {
        for (int i = 0; i < flyCount; i++)
        {
            var index = i;
            Timer.AddDelayFunc(0.2f * i, delegate
            {
                Util.PlaySound("29StarFly");
                var obj = Util.LoadPrefabAtParent("Effects/StarEffect-Mission", mUIObject.transform);
                obj.transform.localPosition = Vector3.one;
                var hudFly = obj.GetComponent<HudFly>();
                hudFly.SetTp(m_starImage.transform, dest);
                EventDelegate.Set(hudFly.tp.onFinished, delegate
                {
                    if (hitCb != null)
                    {
                        hitCb();
                    }
                    if (index == flyCount - 1 && cb != null)
                    {
                        cb.Invoke();
                    }
                    Util.PlaySound("30StarFlyEnd");
                });
            });
        }
    }

    /// <summary>
    /// Music pauses right after the video is requested. The reward callback grants 50 coins, saves
    /// today's date so the button stays hidden until the date changes, refreshes the HUD and
    /// resumes music.
    /// </summary>
    private void OnVideoAdsBtn()
    {
		GlobalVars.Ads.ShowVideo(() =>
        {
            DB.SetString("HudVideoAdsDate", Util.Now().ToShortDateString());
            PaymentManager.GetInstance().AddCoins(50);
            if (GameEnviroment.Instance.EnableGA)
            {
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GAResourceFlowType.Source, "Coins", 50, "Ads", "WatchVideoHud");
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Ads:ShowVideo:Hud");
			}
			RefreshMenu();
            RefreshVideoAdsBtn();
            Util.ResumeMusic();
        });
        Util.PauseMusic();
    }

    private void OnGiftBtn()
    {
        Debug.Log("MyLog: HudManager_OnGiftBtn");
		if (!show_flag)
		{
			return;
		}

		CastleApplication.Singleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGiftPackage>());
        Debug.Log("MyLog: HudManager_OnGiftBtn clicked popup");
    }

    /// <summary>
    /// CheckGiftPackagePop must run first, because through GetAvailableGiftPackage it rewrites
    /// CurrentGiftPackageID, which is read next. The button shows only with a non-zero id and
    /// show_flag set.
    /// </summary>
    public void RefreshGiftPackageBtn()
    {
        Debug.Log("刷新礼包按钮");
        CheckGiftPackagePop();
        int id = DB.GetInt("CurrentGiftPackageID");
        if(id != 0 && show_flag)
        {
            //显示按钮
            m_giftBtn.gameObject.SetActive(true);
            return;
        }

        m_giftBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ticks the countdown at most once a second, and only while both the button and its countdown
    /// label are active.
    /// </summary>
    private void RefreshGiftRemainingTime()
    {
        if (!m_giftBtn.gameObject.activeSelf)
	    {
	        return;
	    }

	    if (!m_giftCountDown.gameObject.activeSelf)
	    {
	        return;
	    }

        if (Timer.GetSysTimeSinceStartUp() - m_lastGiftRefreshTime < 1.0f)
        {
            return;
        }

        // On expiry, the current id is appended to HasBuyGiftBags so CheckGiftPackage rejects it
        // from then on. The current id is then reset to 0 and the button hides.
        m_giftRemainingTime -= TimeSpan.FromSeconds(1);
        if (m_giftRemainingTime.TotalSeconds <= 0)
        {
            //礼包已经过期
            //如果当前的礼包未激活过，则放进激活过的清单里
            int id = DB.GetInt("CurrentGiftPackageID");
            int[] hadBuy = DB.GetIntArray("HasBuyGiftBags");
            int[] newHadBuy = new int[hadBuy.Length + 1];
            hadBuy.CopyTo(newHadBuy, 0);
            newHadBuy[newHadBuy.Length - 1] = id;
            DB.SetIntArray("HasBuyGiftBags", newHadBuy);
            //修改当前的礼包ID为0
            DB.SetInt("CurrentGiftPackageID", 0);
            //关闭图标
            m_giftBtn.gameObject.SetActive(false);
        }
        else
        {
            // Above two days only whole days are shown. Otherwise hours, minutes and seconds are
            // each padded to two digits, so 47 h 5 m 9 s shows 47:05:09; hours come from
            // TotalHours, so values between 24 and 48 keep their full count.
            if (m_giftRemainingTime > TimeSpan.FromDays(2))
            {
                m_giftCountDown.text = m_giftRemainingTime.Days.ToString() + "天";
            }
            else
            {
                m_giftCountDown.text = ((int)m_giftRemainingTime.TotalHours / 10).ToString()
                                        + ((int)m_giftRemainingTime.TotalHours%10).ToString() + ":"
                                        + m_giftRemainingTime.Minutes/10 + (m_giftRemainingTime.Minutes%10).ToString() + ":"
                                        + m_giftRemainingTime.Seconds/10 + (m_giftRemainingTime.Seconds%10).ToString();
            }

            m_lastGiftRefreshTime = Timer.GetSysTimeSinceStartUp();
        }
    }

    public void HideGiftPackageBtn()
    {
        m_giftBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Packages with a time limit get a countdown and the libo_2 icon. A package with activeLevel 0
    /// counts down to its configured endTime, and others count down to the end time stored under
    /// CurrentGiftPackageEndTime. Packages without a limit show the libo icon and no countdown.
    /// </summary>
    private void SetCountDown(GiftPackage giftPackage)
    {
        if (!giftPackage.noTimeLimited)
        {
            //设置剩余倒计时
            if (giftPackage.activeLevel == 0)
            {
                //立刻可购买
                m_giftRemainingTime = giftPackage.endTime - Util.Now();
            }
            else
            {
                string endTime = DB.GetString("CurrentGiftPackageEndTime");
                DateTime time = DateTime.Parse(endTime);
                m_giftRemainingTime = time - Util.Now();
            }
            
            //设置图标为红色
            m_giftBtn.transform.Find("Icon").GetComponent<UISprite>().spriteName = "libo_2";
            //开启倒计时文字
            m_giftCountDown.gameObject.SetActive(true);
        }
        else
        {
            //无限时购买则无改变
            m_giftBtn.transform.Find("Icon").GetComponent<UISprite>().spriteName = "libo";
            m_giftCountDown.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 检查并弹出礼包
    /// </summary>
    void CheckGiftPackagePop()
    {
        int id = DB.GetInt("CurrentGiftPackageID");
        Debug.Log("MyLog: HudManager_CheckGiftPackagePop");

        // GetAvailableGiftPackage is evaluated before show_flag, so the stored current id is
        // updated even when no popup is allowed.
        if (GetAvailableGiftPackage() != null && show_flag)
        {
            string lastDate = DB.GetString("LastPopGiftTime");
            // A popup is queued at most once every three hours, and an empty stored value counts
            // as never popped. The time is written and parsed with InvariantCulture, so the round
            // trip does not depend on the device locale.
            if (lastDate == string.Empty || Util.Now() - DateTime.Parse(lastDate, System.Globalization.CultureInfo.InvariantCulture) > TimeSpan.FromHours(3))
            {
                // When offline without a successful cloud login, this returns before saving the
                // time, so the next check tries again.
                if (GameEnviroment.Instance.OffLineMode && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                {
                    return;
                }
                //间隔三小时，弹窗
                GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGiftPackage>());
                DB.SetString("LastPopGiftTime", Util.Now().ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// return null if no pack available.
    /// </summary>
    /// <returns></returns>
    GiftPackage GetAvailableGiftPackage()
    {
        // 遍历所有礼包
        GiftPackage giftPackage = null;
        // Picks the first package in CustomConfig order that passes CheckGiftPackage and stores
        // its id, or 0 when none passes.
        foreach (var giftPack in CustomConfig.GiftPackages)
        {
            bool available = CheckGiftPackage(giftPack.ID);
            if (available)
            {
                giftPackage = giftPack;
                break;
            }
        }

        //if no available cacheID is 0 else return available.
        if (giftPackage == null)
        {
            DB.SetInt("CurrentGiftPackageID", 0);
            return null;
        }

        DB.SetInt("CurrentGiftPackageID", giftPackage.ID);
        return giftPackage;
    }

    /// <summary>
    /// A package is available when it is in the config and not in HasBuyGiftBags, the current stage
    /// lies between its activeLevel and the total stage count, and its start time has passed. For
    /// packages with timeOpen and a time limit, start plus duration must also not have passed: a
    /// 10:00 start with a 2-hour duration stays available until just before 12:00.
    /// </summary>
    bool CheckGiftPackage(int id)
    {
        //根据ID获得礼包对象
        GiftPackage giftPackageObj = null;

        foreach (var giftPack in CustomConfig.GiftPackages)
        {
            if (giftPack.ID == id)
            {
                giftPackageObj = giftPack;
                break;
            }
        }

        if (giftPackageObj == null)
        {
            return false;
        }

        var giftPackageBought = DB.GetIntArray("HasBuyGiftBags");
        if (giftPackageBought.Contains(giftPackageObj.ID))
        {
            //已经购买过
            return false;
        }

        // 是否在关卡范围内
        if (GlobalVars.CurStageNum > CapsConfig.TotalStageCount ||
            GlobalVars.CurStageNum < giftPackageObj.activeLevel)
        {
            return false;
        }

        // 是否在时间范围内
        if (Util.Now() < giftPackageObj.startTime)
        {
            return false;
        }

        if (giftPackageObj.timeOpen)
        {
            if (!giftPackageObj.noTimeLimited && Util.Now() >= giftPackageObj.startTime + giftPackageObj.duration)
            {
                return false;
            }
        }
        return true;
    }

    //配置广告策略_banner
    public void SetAdStrategy()
    {
        Debug.Log("MyLog: SetAdStrategy");
        
        Debug.Log("MyLog: current triggerAdStrategyCnt " + triggerAdStrategyCnt);
        // The counter is raised before GetAdStrategy is called below, and GetAdStrategy calls back
        // into SetAdStrategy only while the counter is 0. This order lets the body run once and
        // stops the two methods from recursing.
        if (triggerAdStrategyCnt > 0)
        {
            return;
        }
        triggerAdStrategyCnt += 1;

        // 配置广告SDK策略
        Debug.Log("MyLog: SetMediaFlag");
        // The media flag comes from a static method on the Android Java bridge class, so this
        // needs the Android player.
        AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
        mediaFlag = bridgeJavaObj.CallStatic<int>("getMediaFlag");

        Debug.Log("MyLog: getMediaFlag " + mediaFlag);

        // media_load_banner
        Debug.Log("MyLog: SetBanner ...");
        // Banner setup needs the strategy and a non-zero flag, and interGame is set before the
        // loop method is called.
        if (GetAdStrategy("mediaLoadBanner") && mediaFlag != 0)
        {
            Debug.Log("MyLog: SetBanner On");
            interGame = true;
            ShowLoopBannerBySeconds();
        }
        
        Debug.Log("MyLog: SetShowFlag");
        if (GetAdStrategy("mediaLoadVideo"))
        {
            Debug.Log("MyLog: set show_flag to true.");
        }
    }

    /// <summary>
    /// Every ad type reports on except mediaLoadBanner and mediaHideBanner while mediaFlag is 0. A
    /// call made before any SetAdStrategy run also performs that setup.
    /// </summary>
    public bool GetAdStrategy(string adType)
    {
        bool isOn = true;
        if (adType == "mediaLoadBanner" && mediaFlag == 0)
        {
            isOn = false;
        }
        else if (adType == "mediaHideBanner" && mediaFlag == 0)
        {
            isOn = false;
        }

        Debug.Log("MyLog: GetAdStrategy " + adType + " " + isOn);
        if (triggerAdStrategyCnt == 0)
        {
            SetAdStrategy();
        }
        return isOn;
    }

    //播放激励视屏
    public void ShowRewardMediaVideo(string className)
    {
        Debug.Log("MyLog: " + className + "_ShowRewardMediaVideo");
        AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
        bridgeJavaObj.CallStatic("mediaLoadVideo");
    }

    void ShowLoopBanner()
    {
        if (GetAdStrategy("mediaLoopBanner"))
        {
            Debug.Log("MyLog: ShowLoopBanner mediaLoopBanner");
            AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
            bridgeJavaObj.CallStatic("mediaLoopBanner", false);
        }
    }

    //播放视频
    public void ShowScreenVideo(string className)
    {
        // Integer Random.Range excludes the upper bound, so rind runs from 0 to 5 and the even
        // values 0, 2 and 4 give a one-in-two chance.
        if(GetAdStrategy("mediaLoadScreenVideo"))
        {
            int rind = UnityEngine.Random.Range(0, 6);
            Debug.Log("MyLog: MenuManager_ShowScreenVideo_" + className + " rind" + rind);
            if ((rind %2) == 0)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadScreenVideo");
            }
        }
    }

    void ShowLoadBanner()
    {
        if (GetAdStrategy("mediaLoadBanner"))
        {
            Debug.Log("MyLog: ShowLoadBanner mediaLoadBanner");
            AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
            bridgeJavaObj.CallStatic("mediaLoadBanner", false);
        }
    }
    public void ShowHideBanner()
    {
        if (GetAdStrategy("mediaHideBanner"))
        {
            Debug.Log("MyLog: ShowHideBanner mediaHideBanner");
            AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
            bridgeJavaObj.CallStatic("mediaHideBanner");
        }
    }

    public IEnumerator ShowLoopBannerBySeconds()
    {
        Debug.Log("MyLog: ShowLoopBannerBySeconds");
	    if (!HudManager.interGame && mediaFlag != 0)
	    {
		    ShowLoadBanner();
	    }
	    ShowLoopBannerBySeconds();
        yield return new WaitForSecondsRealtime(40);
    }


    /// <summary>
    /// percent 出现原生广告随机机率
    /// </summary>
    /// <param name="className"></param>
    /// <param name="percent"></param>
    public void ShowNativeAdvanceAd(string className, int percent)
    {
        // indexrand uses integer division, so percent must be between 1 and 100. rind runs from 0
        // to twice indexrand and hits at 0, indexrand and twice indexrand. For percent 20,
        // indexrand is 5 and 3 of 11 values hit, about 27%; above 50, indexrand is 1 and every
        // roll hits.
        int indexrand = 100 / percent;
        if (GetAdStrategy("mediaLoadNativeAdvance"))
        {
            int rind = UnityEngine.Random.Range(0, indexrand * 2 + 1);
            Debug.Log("MyLog: " + className + "_ShowNativeAdvanceAd rind " + rind);
            if (rind % indexrand == 0)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadNativeAdvance");
            }
        }
    }

    /// <summary>
    /// <para>is_must</para>  <para>是否必须显示</para>
    /// <para>percent</para>  <para>出现原生广告随机机率</para>
    /// <para>className</para><para></para>
    /// </summary>
    /// <param name="className"></param>
    /// <param name="percent"></param>
    public void ShowNativeAdvanceAd(string className, int percent, bool is_must = false)
    {
        int indexrand = 100 / percent;
        // The non-short-circuit | evaluates GetAdStrategy even when is_must is true, so its
        // logging and possible SetAdStrategy call still happen.
        if (GetAdStrategy("mediaLoadNativeAdvance") | is_must)
        {
            int rind = UnityEngine.Random.Range(0, indexrand * 2 + 1);
            Debug.Log("MyLog: " + className + "_ShowNativeAdvanceAd rind " + rind);
            if (rind % indexrand == 0)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadNativeAdvance");
            }
        }
    }

    /// <summary>
    /// <para>percent </para> <para>出现插屏随机机率</para>
    /// <para>className</para><para></para>
    /// </summary>
    /// <param name="className"></param>
    /// <param name="percent"></param>
    public void ShowInterAd(string className, int percent)
    {
        // Uses the same rounded roll as ShowNativeAdvanceAd, here for the interstitial bridge
        // call.
        int indexrand = 100 / percent;
        if (GetAdStrategy("mediaLoadInter"))
        {
            int rind = UnityEngine.Random.Range(0, indexrand * 2 + 1);
            Debug.Log("MyLog: " + className + "_ShowInterAd rind " + rind);
            if (rind % indexrand == 0)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadInter");
            }
        }
    }


    /// <summary>
    /// <para>is_must</para>  <para>是否必须显示</para>
    /// <para>percent </para> <para>出现插屏随机机率</para>
    /// <para>className</para><para></para>
    /// </summary>
    /// <param name="className"></param>
    /// <param name="percent"></param>
    public void ShowInterAd(string className, int percent, bool is_must = false)
    {
        int indexrand = 100 / percent;
        // As in the native overload, is_must bypasses the strategy result but not the random roll.
        if (GetAdStrategy("mediaLoadInter") | is_must)
        {
            int rind = UnityEngine.Random.Range(0, indexrand * 2 + 1);
            Debug.Log("MyLog: " + className + "_ShowInterAd rind " + rind);
            if (rind % indexrand == 0)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadInter");
            }
        }
    }

    /// <summary>
    /// A plain roll from 0 to 99 against percent, so the chance is exactly percent in 100, unlike
    /// the rounded scheme ShowInterAd uses.
    /// </summary>
    public void ShowInterAd_random(string className, int percent, bool is_must = false)
    {
        if (GetAdStrategy("mediaLoadInter") | is_must)
        {
            int rind = UnityEngine.Random.Range(0, 100);
            Debug.Log("MyLog: " + className + "_ShowInterAd rind " + rind);
            if (rind < percent)
            {
                AndroidJavaClass bridgeJavaObj = new AndroidJavaClass("org.roid.sharp.ILBridge");
                bridgeJavaObj.CallStatic("mediaLoadInter");
            }
        }
    }
}
