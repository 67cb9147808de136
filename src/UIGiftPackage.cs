/*
 * GiftPackage holds the data for one discounted bundle: a gold amount, item rewards, timing fields
 * and price strings. UIGiftPackage shows the package whose ID is stored under
 * "CurrentGiftPackageID", looked up in CustomConfig.GiftPackages, with its gold, item icons, both
 * prices and a discount percentage. Buying goes through PaymentManager.BuyGiftBag with payment
 * index 8. Its callback flies the rewards to the HUD, clears the stored ID, appends the package ID
 * to the purchased list and records analytics. OnCreate and OnShow return at once while show_flag
 * is false.
 */
using UnityEngine;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

public class GiftPackage
{
	public int ID;
	public int gold;
	public GameRewards rewards;
	public int activeLevel;
	public System.DateTime startTime;
	public System.TimeSpan duration;
	public System.DateTime endTime;
	public bool timeOpen;
	public bool noTimeLimited;
	public string price;
	public string discountPrice;
	public string discount;
}

public class UIGiftPackage : UIWindow {

	UILabel m_goldLabel;
	/// <summary>
	/// Slot 0 is the prefab's Gift1. Slots 1 and 2 are clones named Gift2 and Gift3, made in
	/// OnCreate.
	/// </summary>
	Transform[] m_giftTrans = new Transform[3];
	UILabel m_price;
	UILabel m_discountPrice;
	UILabel m_discount;
	UIButton m_buyBtn;
	UIButton m_closeBtn;
	Transform m_goldIcon;
	GiftPackage giftPackage;

	/// <summary>
	/// While false, OnCreate and OnShow skip everything after their first log line, including
	/// base.OnCreate and base.OnShow.
	/// </summary>
	bool show_flag = false;
	public override void OnCreate()
	{
		Debug.Log ("MyLog: UIGiftPackage_OnCreate");
		if (!this.show_flag)
		{
			return;
		}

		Debug.Log ("MyLog: UIGiftPackage_OnCreate show window");
		base.OnCreate ();

		Transform goldTrans = GetChildComponent<Transform> ("Gold");
		m_goldLabel = goldTrans.FindChild ("GoldNum").transform.GetComponent<UILabel>();
		m_goldIcon = goldTrans.Find ("GoldIcon");

		m_price = GetChildComponent<UILabel> ("PriceBefore").transform.GetComponent<UILabel> ();
		m_discountPrice = GetChildComponent<UILabel> ("PriceAfter").transform.GetComponent<UILabel> ();
		m_discount = GetChildComponent<UILabel> ("DiscountLabel").transform.GetComponent<UILabel> ();

		m_buyBtn = GetChildComponent<UIButton> ("BuyBtn");

		AddChildComponentMouseClick ("BuyBtn", OnBuyBtn);

		m_closeBtn = AddButtonClick ("CloseBtn", OnCloseBtn);

		m_giftTrans [0] = GetChildComponent<Transform> ("Gift1");
		// The clones share Gift1's parent until ShowGiftPackageContent moves them to their
		// anchors.
		for (int i = 1; i < 3; ++i)
		{
			GameObject copy = GameObject.Instantiate (m_giftTrans[0].gameObject);
			copy.transform.parent = m_giftTrans[0].parent;
			copy.name = "Gift" + (i + 1);

			m_giftTrans [i] = copy.transform;
		}
	}

	public override void OnShow()
	{
		Debug.Log ("MyLog: UIGiftPackage_OnShow");
		if (!this.show_flag)
		{
			return;
		}

		Debug.Log ("MyLog: UIGiftPackage_OnShow show window");
		base.OnShow ();  	  
		SingletonClass<HudManager>.Instance.ShowRes();

		MapGlobal.Blur(true);
		CameraEffectManager.Singleton.BlurGameArea(true, false, true);

		// Re-enabled because a completed purchase disables both buttons.
		m_buyBtn.enabled = true;
		m_closeBtn.enabled = true;

		// If no package matches the stored ID, giftPackage keeps its earlier value (null the first
		// time) and the content is not refreshed.
		int giftPackageID = DB.GetInt ("CurrentGiftPackageID");
		if (CustomConfig.GiftPackages != null) 
		{
			foreach (GiftPackage gift in CustomConfig.GiftPackages) 
			{
				if (gift.ID == giftPackageID)
				{
					giftPackage = gift;
					break;
				}
			}
		}
		if (giftPackage != null) 
		{
			ShowGiftPackageContent (giftPackage);
		}

		m_goldIcon.gameObject.SetActive (true);

		if (GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent ("GiftBag:Discount:Show");
		}
	}

	public override void OnHide()
	{
		base.OnHide ();

		MapGlobal.Blur(false);
		CameraEffectManager.Singleton.BlurGameArea(false, false, false);
	}

	public override void OnBackKey()
	{
		// The back key is ignored while the close button is disabled, which is the case from a
		// purchase until the flight closes the window.
		if (!m_closeBtn.enabled)
			return;
		
		base.OnBackKey ();
	}

	private void OnCloseBtn()
	{
		CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);
	}

	private void OnBuyBtn()
	{

		// Payment index 8 is the same item whose price is shown as the discounted price.
		// ProcessBuyGiftPackDiscount runs as the payment callback.
		PaymentManager.GetInstance ().BuyGiftBag (8, ProcessBuyGiftPackDiscount);

	}

	private void ProcessBuyGiftPackDiscount()
	{
		Debug.Log ("MyLog: UIGiftPackage_ProcessBuyGiftPackDiscount");
		
		// Both buttons are disabled so the window cannot close mid-flight; the flight callback
		// closes it instead.
		m_buyBtn.enabled = false;
		m_closeBtn.enabled = false;
		
		GlobalVars.Ads.SetHomeShowInterstitial(false);
		// Gold is added first and the items after it, so the rewards line up with fromItems: index
		// 0 is the gold icon and 1 to 3 are the gift slots. A package with 500 gold builds
		// "gold:500".
		GameRewards rewards = CapsConfig.TranslateStrToRewards(string.Format("gold:{0}", giftPackage.gold));
		rewards.Items.AddRange (giftPackage.rewards.Items);

		Transform[] fromItems = new Transform[4];

		fromItems[0] = m_goldIcon;
		for (int i = 1; i < 4; ++i)
		{
			fromItems [i] = m_giftTrans [i - 1];
		}

		SingletonClass<HudManager>.Instance.PlayFlyRewardsWithCountLimit(rewards, fromItems, 3, ()=>
			{
				BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
			}, 0.6f);

		// The stored current ID is reset to 0, and this package's ID is added to the purchased
		// list.
		DB.SetInt("CurrentGiftPackageID", 0);
		AddHasBuyGiftpackage (giftPackage.ID);

		SingletonClass<HudManager>.Instance.HideGiftPackageBtn();
		SingletonClass<AdjustManager>.Singleton.SetCount("giftbag", 1);

		if (GameEnviroment.Instance.EnableGA)
		{
			string pre = "GiftBag:Discount";
			GA_Wrapper.AddDesignEvent (pre + ":Buy");
			GA_Wrapper.AddDesignEvent (pre + ":Stage:" + LocalUser.Current.FinishedStageCount);
			Util.GAStatisticsRewards(rewards, "GiftBag");
		}
	}

	void ShowGiftPackageContent(GiftPackage giftPackage)
	{
		Debug.Log ("MyLog: UIGiftPackage_ShowGiftPackageContent");
		
		int gold= giftPackage.gold;
		m_goldLabel.text = gold.ToString();

		PaymentManager.PaymentSubItem discount = PaymentManager.GetInstance ().GetPaymentItemByIndex (8).GetMinOrderSubItem ();
		m_discountPrice.text = discount.PriceStr;

		// The discount is parsed with the invariant culture, so "0.45" reads the same in every
		// locale. It shows as 45%, and 0.456 truncates to 45%.
		float f=float.Parse (giftPackage.discount, System.Globalization.CultureInfo.InvariantCulture);
		// The original price comes from payment item 9, and the discounted price from item 8.
		m_price.text = PaymentManager.GetInstance ().GetPaymentItemByIndex (9).GetMinOrderSubItem ().PriceStr;
		m_discount.text = ((int)(f * 100)).ToString () + "%";

		List<GameRewards.RewardValue> items = giftPackage.rewards.Items;
		int itemCount = items.Count;

		// Every slot is hidden first, then only the first itemCount slots are shown again.
		foreach(Transform tran in m_giftTrans)
		{
			tran.gameObject.SetActive (false);
		}

		for (int i = 0 ; i < itemCount; ++i)
		{
			GameRewards.RewardValue item = items [i];

			Transform tran = m_giftTrans [i];
			tran.gameObject.SetActive (true);
			// Each slot is moved under an anchor named by the item count and its position. With
			// two items that is "GiftTag2_1" and "GiftTag2_2". Its local position and scale are
			// then reset so it sits exactly on the anchor.
			tran.parent = GetChildComponent<Transform> ("GiftTag" + itemCount + "_" + (i + 1));

			tran.localPosition = Vector3.zero;
			tran.localScale = Vector3.one;

			UISprite sprite = tran.Find ("Single").GetComponent<UISprite> ();
			sprite.spriteName = item.ItemId.ToString ();

			UILabel valueLabel = tran.Find ("Label").GetComponent<UILabel> ();
			// Amount text such as "X3".
			valueLabel.text = "X" + item.Value;
		}
	}

	/// <summary>
	/// Appends an entry by reading the stored array, copying it into one that is one longer,
	/// putting id in the last element and writing the array back.
	/// </summary>
	private void AddHasBuyGiftpackage(int id)
	{
		Debug.Log ("MyLog: UIGiftPackage_AddHasBuyGiftpackage");
		int[] all = DB.GetIntArray ("HasBuyGiftBags");
		int[] news = new int[all.Length + 1];
		all.CopyTo (news, 0);
		news [news.Length - 1] = id;
		DB.SetIntArray ("HasBuyGiftBags", news);
	}
}
