/*
 * Runs the popup shown when a stage is lost, offering to continue or give up. Refresh runs on
 * every show: it reads the fail reason from GameLogic, picks the item pack to sell and selects one
 * of three layouts. Those layouts spend an owned plus-step item, pay the pack's coin price, or buy
 * the gift bag with Id 333 when coins fall short and that gift was never bought. Every continue
 * route ends in Add5StepAndResumeGame. Giving up goes through OnBackKey, which can ask for a
 * second confirmation through the UIFailedAnim bubble. m_useItemTime and m_secondConfirm persist
 * across shows until Reset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Puzzle;
using Facebook.Unity;

public class UIGameEnd : UIWindow
{	
	/// <summary>
	/// Board i holds i+1 target slots, so a stage with n collect targets uses board n-1;
	/// m_targetItems[i, j] is filled only for j &lt;= i.
	/// </summary>
	private Transform[] m_targetBoards =  new Transform[CustomConfig.MaxStageItemTypeNum];
	private Transform[,] m_targetItems = new Transform[CustomConfig.MaxStageItemTypeNum, CustomConfig.MaxStageItemTypeNum];
	
	private Transform plusStepGiftBag;
	private Transform BaseItemHint;
	/// <summary>
	/// Same triangular layout for the pack's item icons: hint group i shows i+1 icons.
	/// </summary>
	private Transform[] m_itemHints = new Transform[CustomConfig.MaxStageItemTypeNum];
	private UISprite[,] m_itemIcons = new UISprite[CustomConfig.MaxStageItemTypeNum, CustomConfig.MaxStageItemTypeNum];
	private UISprite[] m_plusStepGiftBagIcons = new UISprite[CustomConfig.MaxStageItemTypeNum];
	/// <summary>
	/// OnCreate looks up only MaxStageItemTypeNum-1 gift icons and labels, so RefreshGiftBag needs
	/// a gift bag with no more rewards than that.
	/// </summary>
	private UILabel[] m_plusStepGiftBagLabels = new UILabel[CustomConfig.MaxStageItemTypeNum-1];

	private UILabel m_useTxt;
	private UILabel m_plusStepCoinTxt;
	private UILabel m_giftPriceTxt;
	private UILabel m_giftDiscountPriceTxt;
	private UIFailedAnim m_failedAnim;
	private UIButton playOnBtn;
	private UIButton payGiftBtn;

	private TGameFailReason m_failReason;
	/// <summary>
	/// Also used directly as the index into CapsConfig.GameItemPacks; a fail reason matching no
	/// case in Refresh keeps the previous value.
	/// </summary>
	private PurchasedItemPack m_needToBuyItemPack = PurchasedItemPack.None;
	/// <summary>
	/// Continues taken since Reset. For a step-limit fail Refresh casts min(count, 3) to the pack,
	/// so 0 continues select pack value 0 and five continues select 3.
	/// </summary>
	private int m_useItemTime = 0;
	/// <summary>
	/// Set when OnBackKey shows the confirm bubble; the next back press then ends the game, and a
	/// later continue is reported as a second-confirm play-on.
	/// </summary>
	private bool m_secondConfirm = false;
	
	private GiftBag giftBag;

	public override void OnCreate ()
	{
		base.OnCreate ();
		m_useTxt = GetChildComponent<UILabel>("UseTxt");
		m_plusStepCoinTxt = GetChildComponent<UILabel>("PlusStepCoinTxt");
		playOnBtn = GetChildComponent<UIButton>("PlayOnBtn");
		payGiftBtn = GetChildComponent<UIButton>("PayGiftBtn");
		AddChildComponentMouseClick("PlayOnBtn", OnPlayOn);
		AddChildComponentMouseClick("GiveUpBtn", OnBackKey);
		AddChildComponentMouseClick("PayGiftBtn", OnBuyGiftBagBtn);

		m_giftPriceTxt = GetChildComponent<UILabel>("GiftPrice");
		m_giftDiscountPriceTxt = GetChildComponent<UILabel>("GiftDiscountPrice");

		// The TargetItem children must be MaxStageItemTypeNum boards in order, and board i must
		// contain children Item1 to Item(i+1).
		Transform target = GetChildComponent<Transform> ("TargetItem");
		for (int i = 0; i < CustomConfig.MaxStageItemTypeNum; i++) {
			m_targetBoards[i] = target.GetChild(i);

			for (int j=0;j<i+1;j++) {
				m_targetItems[i,j] = m_targetBoards[i].Find("Item" + (j + 1));
			}
		}

		Transform item = GetChildComponent<Transform> ("ItemHint");
		for (int i = 0; i < CustomConfig.MaxStageItemTypeNum; i++) {
			m_itemHints[i] = item.GetChild(i);

			for (int j=0;j<i+1;j++) {
				m_itemIcons[i,j] = UI_Extensions.FindChild<UISprite>(m_itemHints[i],"Icon" + (j + 1));
			}
		}

		// The animation is a separate window; OnShow shows it and Add5StepAndResumeGame hides it.
		m_failedAnim = UIWindowManager.Singleton.GetUIWindow<UIFailedAnim> ();

		plusStepGiftBag = GetChildComponent<Transform>("PlusStepGiftBag");
		BaseItemHint = plusStepGiftBag.Find("BaseItemHint");
		for(int i=0;i<(CustomConfig.MaxStageItemTypeNum - 1);i++){
			m_plusStepGiftBagIcons[i] = UI_Extensions.FindChild<UISprite>(plusStepGiftBag,"GiftIcon" + (i + 1));
		}
		for(int i=0;i<(CustomConfig.MaxStageItemTypeNum - 1);i++){
			m_plusStepGiftBagLabels[i] = UI_Extensions.FindChild<UILabel>(plusStepGiftBag,"GiftLabel" + (i + 1));
		}
	}

	public override void OnShow ()
	{
		base.OnShow ();
		// Blur is switched on here and off in OnHide, so the two stay paired.
		CameraEffectManager.Singleton.BlurGameArea (true);
		Refresh();
		m_failedAnim.ShowWindow ();

        SingletonClass<CastleNotification>.Singleton.OnReduceHeart();
	}

	public override void OnHide ()
	{
		base.OnHide ();
		CameraEffectManager.Singleton.BlurGameArea (false);
	}

	public void Refresh() {
		m_failReason = GameLogic.Singleton.GetFailReason ();
		switch (m_failReason) {
			case TGameFailReason.StepLimit:
				// Example: after two continues the step-limit pack is value 2; from the third
				// continue on it stays at 3.
				m_needToBuyItemPack = (PurchasedItemPack)Mathf.Min (m_useItemTime, 3);
				break;
			case TGameFailReason.TimeBombIsBombed:
				m_needToBuyItemPack = PurchasedItemPack.ItemAfterGame_PlusBombTime;
				break;
			case TGameFailReason.StepLimitAndTimeBombIsBombed:
				m_needToBuyItemPack = PurchasedItemPack.ItemAfterGame_PlusBombTime;
				break;
		}

		// GameItemPacks needs an entry for every pack value, including None, because the enum
		// value is the index.
		GameItemPack pack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];

		// ProcessBuyGiftBag sets this to 1, so the gift layout is offered only until the first
		// gift purchase.
		int hasBuyStepGift = DB.GetInt("HasBuyStepGift");
		// Free layout: only when the pack is None and a plus-step item is owned, and OnPlayOn then
		// spends that item instead of coins.
		if (m_needToBuyItemPack == PurchasedItemPack.None && GameUserItemManager.Instance.GetItemCount (PurchasedItem.ItemAfterGame_PlusStep) > 0) {
			m_useTxt.gameObject.SetActive(true);
			m_plusStepCoinTxt.gameObject.SetActive(false);
			plusStepGiftBag.gameObject.SetActive(false);
			payGiftBtn.gameObject.SetActive(false);
			playOnBtn.gameObject.SetActive(true);
		} else {
			// Coins below the pack price and gift not yet bought: PlayOn is hidden and the item
			// hint moves into BaseItemHint inside the gift panel.
			if(LocalUser.Current.Coins < pack.Coin  && hasBuyStepGift == 0){
				MoveItemHint(BaseItemHint);
				plusStepGiftBag.gameObject.SetActive(true);
				payGiftBtn.gameObject.SetActive(true);
				playOnBtn.gameObject.SetActive(false);
				giftBag = null;
				// If no gift bag has Id 333, giftBag stays null, RefreshGiftBag is skipped and the
				// pay button keeps its previous enabled state.
				foreach(var item in CapsConfig.GiftBags){
					if(item.Id==333){
						giftBag = item;
						break;
					}
				}
				if(giftBag != null){
					RefreshGiftBag(giftBag);
					if (GameEnviroment.Instance.EnableGA)
					{
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GiftBag:Step:Show");
					}
				}
			}else{
				plusStepGiftBag.gameObject.SetActive(false);
				payGiftBtn.gameObject.SetActive(false);
				playOnBtn.gameObject.SetActive(true);
				m_useTxt.gameObject.SetActive(false);
				m_plusStepCoinTxt.gameObject.SetActive(true);
				m_plusStepCoinTxt.text = pack.Coin.ToString();
				MoveItemHint(plusStepGiftBag.parent);
			}

		}
		RefreshTarget();
		RefreshItems();
	}

	private void RefreshTarget() {
		for (int i = 0; i < m_targetBoards.Length; i++) {
			m_targetBoards[i].gameObject.SetActive(false);
		}
		List<CollectData> needCollects = GlobalVars.CurStageData.CollectTargets;
		// Example: 3 targets select board 2 with slots Item1 to Item3, so the stage needs between
		// 1 and MaxStageItemTypeNum targets.
		int boardIndex = needCollects.Count - 1;
		m_targetBoards[boardIndex].gameObject.SetActive(true);
		for (int i = 0; i < needCollects.Count; i++) {
			// Current counts come from GameLogic's playing stage data and required counts from
			// GlobalVars, paired by index.
			RefreshTargetItem(m_targetItems[boardIndex, i],  GameLogic.Singleton.PlayingStageData.CollectTargets[i], needCollects[i]);
		}
	}

	private void RefreshItems() {
		GameItemPack pack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];
		for (int i = 0; i < m_itemHints.Length; i++) {
			m_itemHints[i].gameObject.SetActive (false);
		}
		// Same scheme as the targets: a pack of n items uses hint group n-1, and each icon's
		// sprite name is the item id's enum name.
		int boardIndex = pack.items.Items.Count - 1;
		m_itemHints [boardIndex].gameObject.SetActive (true);
		for (int i = 0; i < pack.items.Items.Count; i++) {
			m_itemIcons [boardIndex, i].spriteName = pack.items.Items[i].ItemId.ToString();
		}
	}

	/// <summary>
	/// Fills one target slot from the required color and both counts. The current count turns red
	/// while it is below the requirement and uses the normal two-tone gradient once it is met or
	/// exceeded.
	/// </summary>
	public static void RefreshTargetItem(Transform trans, CollectData curCollect, CollectData needCollect) {
		UISprite blockColor = trans.FindChild<UISprite>("Icon");
		UILabel numCurrent = trans.FindChild<UILabel>("Num/NumCurrent");
		UILabel numTarget = trans.FindChild<UILabel>("Num/NumTarget");
		blockColor.spriteName = GameUtil.GetCollectIconSpriteName(needCollect.BlockColor);
		numCurrent.text = curCollect.CollectCount.ToString();
		numTarget.text = needCollect.CollectCount.ToString();

		if (curCollect.CollectCount < needCollect.CollectCount) {
			numCurrent.gradientTop = Color.red;
			numCurrent.gradientBottom = Color.red;
		} else {
			numCurrent.gradientTop = NGUIMath.HexToColor (0x9a4b23ff);
			numCurrent.gradientBottom = NGUIMath.HexToColor (0x6a3012ff);
		}
	}

	/// <summary>
	/// Common tail of every continue route. It adds no steps itself; the coin and gift routes add
	/// them from the pack beforehand. It raises m_useItemTime, which selects a higher pack next
	/// time, and clears the fail reason before ProcessNest and closing the popup.
	/// </summary>
	private void Add5StepAndResumeGame() {
		if (m_secondConfirm) {
			if (GameEnviroment.Instance.EnableGA)
			{
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:SecondConfirm:PlayOn", GlobalVars.CurStageNum));
				GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SecondConfirm:PlayOn");
				GameLogic.Singleton.SetSecondConfirmPlayOn();
			}
		}
		m_useItemTime++;
		m_failedAnim.HideWindow (true);
		GameLogic.Singleton.SetGameFailReason (TGameFailReason.None);

		GameLogic.Singleton.ProcessNest ();
		GameState.Instance.ClosePopUpWindow ();
	}

	private void OnPlayOn() {
		// Free route first: if UseItem fails, control falls through to paying coins for the same
		// pack.
		if (m_needToBuyItemPack == PurchasedItemPack.None) {
			if (GameUserItemManager.Instance.UseItem (PurchasedItem.ItemAfterGame_PlusStep, 1)) {
				Debug.Log ("MyLog:UIGameEnd_OnPlayBtn m_needToBuyItemPack_ItemAfterGame_PlusStep");
				Add5StepAndResumeGame();
				return;
			}
		}

		GameItemPack pack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];
		// If ConsumeCoins returns false, the store opens and this popup is not closed here.
		if (PaymentManager.GetInstance().ConsumeCoins(pack.Coin)) {
			Debug.Log ("MyLog:UIGameEnd_OnPlayBtn gameItemPack");
			for (int i = 0; i < pack.items.Items.Count; i++) {
				var curItem = pack.items.Items[i].ItemId;
				// Step items add 5, 10 or 20 moves, the bomb-time item does nothing here, and the
				// pre-game bomb and color items are applied at once through PreGameItem.
				switch(curItem) {
					case PurchasedItem.ItemAfterGame_PlusStep:
						GameLogic.Singleton.AddStep(5);
						break;
					case PurchasedItem.ItemAfterGame_PlusStep10:
						GameLogic.Singleton.AddStep(10);
						break;
					case PurchasedItem.ItemAfterGame_PlusStep20:
						GameLogic.Singleton.AddStep(20);
						break;
					case PurchasedItem.ItemAfterGame_PlusBombTime:
						break;
					case PurchasedItem.ItemPreGame_AddBomb:
					case PurchasedItem.ItemPreGame_AddEatColor:
						SingletonClass<PreGameItem>.Singleton.SetUse(curItem);
						SingletonClass<PreGameItem>.Singleton.UseGameEndItem();
						break;
				}

				LocalUser.Current.GameStatistics.GetStageStatistics ().UserItem(curItem);

				// These events fire once per item in the pack, each carrying the whole pack price.
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
				{
					string stageStr = string.Format("{0}Stage",GlobalVars.CurStageNum);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByItem:" + m_needToBuyItemPack.ToString(), pack.Coin);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("BuyItemByStage:" + stageStr, pack.Coin);
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", pack.Coin, "InGame", m_needToBuyItemPack.ToString());
				}
			}

			Debug.Log ("MyLog:UIGameEnd_OnPlayBtn Add5StepAndResumeGame");
			Add5StepAndResumeGame();
			SingletonClass<AdjustManager>.Singleton.AddCount("add5step_user");
            SingletonClass<AdjustManager>.Singleton.AddCount("add5step");
		}
		else
		{
			Debug.Log ("MyLog:UIGameEnd_OnPlayBtn interGaming->false");
			FacebookGameObject.interGaming = false;
			UIStore.Show("UIGameEnd");
		}
	}

	/// <summary>
	/// Until this is called, the continue count and confirm flag carry over across shows.
	/// </summary>
	public void Reset(){
		m_useItemTime = 0;
		m_secondConfirm = false;
	}

	/// <summary>
	/// Gold rewards show the coin sprite, the hammer item a fixed sprite and other items their enum
	/// name; each label shows the reward value.
	/// </summary>
	private void RefreshGiftBag(GiftBag giftBag){
		GameItemPack pack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];
		var rewards = giftBag.Rewards.Items;
		for(int i=0;i<rewards.Count;i++){
			if(rewards[i].Type == GameRewardType.Gold){
				m_plusStepGiftBagIcons[i].spriteName = "ItemCoin";
			}else{
				if(rewards[i].ItemId == PurchasedItem.ItemInGame_Hammer){
					m_plusStepGiftBagIcons[i].spriteName = "Hammer";
				}else{
					m_plusStepGiftBagIcons[i].spriteName = rewards[i].ItemId.ToString();
				}
			}
			m_plusStepGiftBagLabels[i].text = rewards[i].Value.ToString();
		}

		// The discount price comes from payment item 7, the index BuyGiftBag uses; the other price
		// label shows payment item 1. Both use the lowest-order sub-item.
		var paymentItem = PaymentManager.GetInstance().GetPaymentItemByIndex(7);
		PaymentManager.PaymentSubItem subItem = paymentItem.GetMinOrderSubItem();
		m_giftDiscountPriceTxt.text = subItem.PriceStr;
		m_giftPriceTxt.text = PaymentManager.GetInstance().GetPaymentItemByIndex(1).GetMinOrderSubItem().PriceStr;

		// OnBuyGiftBagBtn disables the button on tap, so repeated taps cannot start a second
		// purchase before the next Refresh.
		payGiftBtn.enabled = true;
	}
	
	private void OnBuyGiftBagBtn(){
		payGiftBtn.enabled = false;
		PaymentManager.GetInstance().BuyGiftBag(7,ProcessBuyGiftBag);
	}

	/// <summary>
	/// Purchase callback: grants the current pack's items like OnPlayOn but without charging coins,
	/// then adds the gift's coins and items and resumes play.
	/// </summary>
	private void ProcessBuyGiftBag(){
		GameItemPack pack = CapsConfig.GameItemPacks[(int)m_needToBuyItemPack];
		for (int i = 0; i < pack.items.Items.Count; i++) {
			var curItem = pack.items.Items[i].ItemId;
			switch(curItem) {
				case PurchasedItem.ItemAfterGame_PlusStep:
					GameLogic.Singleton.AddStep(5);
					break;
				case PurchasedItem.ItemAfterGame_PlusStep10:
					GameLogic.Singleton.AddStep(10);
					break;
				case PurchasedItem.ItemAfterGame_PlusStep20:
					GameLogic.Singleton.AddStep(20);
					break;
				case PurchasedItem.ItemAfterGame_PlusBombTime:
					break;
				case PurchasedItem.ItemPreGame_AddBomb:
				case PurchasedItem.ItemPreGame_AddEatColor:
					SingletonClass<PreGameItem>.Singleton.SetUse(curItem);
					SingletonClass<PreGameItem>.Singleton.UseGameEndItem();
					break;
			}
		}

		GameRewards rewards = giftBag.Rewards;
		for (int i = 0; i < rewards.Items.Count; i++) {
			if (rewards.Items[i].Type == GameRewardType.Gold)
			{
				PaymentManager.GetInstance().AddCoins(rewards.Items[i].Value, true);
			}
			else if(rewards.Items[i].Type == GameRewardType.Item)
			{
				GameUserItemManager.Instance.AddItem (rewards.Items[i]);
			}
		}
		
		UIWindowManager.Singleton.GetUIWindow<UIGameHead>().RefreshItemNum();
		// With the flag set, every later Refresh skips the gift layout.
		DB.SetInt("HasBuyStepGift",1);
		Add5StepAndResumeGame();

		/// for adjust.
		SingletonClass<AdjustManager>.Singleton.SetCount("giftbag",2);

		if (GameEnviroment.Instance.EnableGA)
		{
			string eventName = "GiftBag:Step";
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(eventName + ":Buy");
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(eventName + ":Stage:" +GlobalVars.CurStageNum);
			Util.GAStatisticsRewards(giftBag.Rewards, "GiftBag");
		}
	}

	/// <summary>
	/// Two-step give-up. If every target is within its per-color TargetSecondConfirm margin, the
	/// first press only shows the bubble and the second press ends the game with the retry screen.
	/// If any target is further off, the game ends at once.
	/// </summary>
	public override void OnBackKey ()
	{
		Debug.Log ("MyLog:UIGameEnd_OnBackKey");
		FacebookGameObject.interGaming = false;
		if (m_secondConfirm) {
			m_failedAnim.HideBubble ();
			GameState.Instance.ClosePopUpWindow ();
			UIStageInfo.ShowRetry ();
			GameLogic.Singleton.GameEnd(false);
		} else {
			bool needSecondConfirm = true;

			for (int i = 0; i < GlobalVars.CurStageData.CollectTargets.Count; i++)
			{
				var curCollect = GameLogic.Singleton.CurrentBlockArea.PlayingStageData.CollectTargets[i];
				var needCollect = GlobalVars.CurStageData.CollectTargets[i];
				// Example: 20 required and 17 collected leave 3; with a margin of 5 for that color
				// this target counts as close.
				var needCount  = needCollect.CollectCount - curCollect.CollectCount;
				int secondConfirmCount = CustomConfig.TargetSecondConfirm[(int)needCollect.BlockColor];

				if(needCount > secondConfirmCount){
					needSecondConfirm = false;
					break;
				}

			}

			if (needSecondConfirm == true) {
				m_secondConfirm = true;
				m_failedAnim.ShowBubble ();
				if (GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:SecondConfirm:Show", GlobalVars.CurStageNum));
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("SecondConfirm:Show");
				}
			} else {
				GameState.Instance.ClosePopUpWindow ();
				GameLogic.Singleton.GameEnd (false);
				// FailTimes is only read here. Values 0, 5, 10 and so on recommend an item, and
				// any exception there falls back to the extension screen.
				int failTimes = DB.GetInt("FailTimes");
                Debug.Log("失败次数：" + failTimes);

				if (failTimes % 5 == 0)
				{
					try{
						PopRecommendUseItem();
					}catch(Exception e){
						Debug.LogError(e);
						UIStageInfo.ShowExtension(true, false);

					}
				}
				else
				{
					UIStageInfo.ShowExtension(true, false);
				}
			}
		}

	}

	/// <summary>
	/// Reparents the shared container of all hint groups, the parent of hint 0, and resets its
	/// local position and scale, so one hint group serves both layouts.
	/// </summary>
	private void MoveItemHint (Transform parent)
	{
		Transform tran = m_itemHints[0].parent;
		tran.parent = parent;
		tran.localPosition = Vector3.zero;
		tran.localScale = Vector3.one;
		tran.gameObject.SetActive(true);
	}

	/// <summary>
	/// Pop a use item window to recommend use item.
	/// </summary>
	private void PopRecommendUseItem(){
		// Recommends the first PreGameItem entry with a positive count and falls back to entry 0;
		// an empty Items array throws, which OnBackKey catches.
		PurchasedItem recommendItem = PurchasedItem.None;
		for(int i = 0;i<SingletonClass<PreGameItem>.Singleton.Items.Length;i++){
			if(GameUserItemManager.Instance.GetItemCount(SingletonClass<PreGameItem>.Singleton.Items[i]) > 0){
				recommendItem = SingletonClass<PreGameItem>.Singleton.Items[i];
				break;
			}
		}
		if(recommendItem == PurchasedItem.None){
			recommendItem = SingletonClass<PreGameItem>.Singleton.Items[0];
		}
		UIGetItem.Show(recommendItem, string.Empty, false, true);
	}
}
