/*
 * A popup that offers a pack of three of one game item for coins or, in recommend mode, lets the
 * player use an item they already own. Show stores the item, cart type and recommend flag on the
 * single window instance kept by the window manager, then opens it as a main or sub popup. OnShow
 * reads those fields to fill the labels and choose which button to show. A successful buy spends
 * coins, adds the items, logs analytics, closes through OnClose and tells the stage info window.
 * When coins run short it opens the store instead. OnClose and OnBackKey reset buyItem to None, so
 * Show must set it again before each display.
 */
using UnityEngine;
using GameAnalyticsSDK.Wrapper;

public class UIGetItem : UIWindow
{
    UILabel m_itemNum;
    UILabel m_itemDesc;
    UILabel m_itemName;
    UILabel m_itemPrice;
    UISprite m_itemIcon;
	UIButton m_buyBtn;
	UIButton m_useBtn;

    /// <summary>
    /// Each successful purchase adds this many units, and OnShow shows the same number in the count
    /// label.
    /// </summary>
    private const int buyNum = 3;
	/// <summary>
	/// Passed to UIStore.Show when the coin payment fails.
	/// </summary>
	private string m_purchaseCartType;

	PurchasedItem buyItem;

	/// <summary>
	/// Set by Show. It switches OnShow to the recommend texts and the use-or-buy choice, and makes
	/// closing reopen the stage extension.
	/// </summary>
	bool m_recommend;

    public override void OnCreate()
    {
        base.OnCreate();
        m_itemNum = GetChildComponent<UILabel>("ItemNum");
        m_itemDesc = GetChildComponent<UILabel>("ItemDesc");
        m_itemName = GetChildComponent<UILabel>("ItemName");
        m_itemPrice = GetChildComponent<UILabel>("ItemPrice");
        m_itemIcon = GetChildComponent<UISprite>("ItemIcon");

		m_buyBtn = GetChildComponent<UIButton>("BuyBtn");
		m_useBtn = GetChildComponent<UIButton>("UseBtn");

        AddChildComponentMouseClick("BuyBtn", OnBuyBtn);
		AddChildComponentMouseClick("UseBtn", OnUseBtn);
        AddChildComponentMouseClick("CloseBtn", OnClose);
    }

	/// <summary>
	/// The window comes from the manager, so these fields persist between showings until they are
	/// overwritten. isSub picks PopUpSubWindow over PopUpWindow.
	/// </summary>
	public static void Show(PurchasedItem buyItem, string purchaseCartType, bool isSub, bool recommend)
    {
        UIGetItem window = UIWindowManager.Singleton.GetUIWindow<UIGetItem>();
        window.buyItem = buyItem;
		window.m_purchaseCartType = purchaseCartType;
		window.m_recommend = recommend;

        if (isSub)
        {
			CastleApplication.Singleton.mCurGameState.PopUpSubWindow(window);
        }
        else
        {
			CastleApplication.Singleton.mCurGameState.PopUpWindow(window);
        }

    }

    public override void OnShow()
    {
        base.OnShow();

        MapGlobal.Blur(true);
        CameraEffectManager.Singleton.BlurGameArea(true, false, true);

		// The enum value is cast to an index into CapsConfig.GameItems, so that array's order must
		// follow the PurchasedItem values.
		m_itemPrice.text = CapsConfig.GameItems[(int)buyItem].Price.ToString();

        m_itemNum.text = buyNum.ToString();
        // The icon sprite is named exactly like the enum member.
        m_itemIcon.spriteName = buyItem.ToString ();

		if (m_recommend) 
		{
			if (GameEnviroment.Instance.EnableGA)
			{
				GA_Wrapper.AddDesignEvent ("Item:Recommend:Fail5Show");
			}

			m_itemName.text = Localization.Get ("RecommendUseItem");
			m_itemDesc.text = Localization.Get ("RecommendUseItemHint");

			// In recommend mode exactly one button is active: Use if the player owns at least one
			// of the item, otherwise Buy.
			if (GameUserItemManager.Instance.GetItemCount (buyItem) > 0) {
				m_useBtn.gameObject.SetActive (true);
				m_buyBtn.gameObject.SetActive (false);
			} else {
				m_buyBtn.gameObject.SetActive (true);
				m_useBtn.gameObject.SetActive (false);
			}

		} else {
			// Localization keys are built from the numeric enum value; an item whose value is 5
			// reads "ItemName5" and "ItemDesc5".
			m_itemName.text = Localization.Get ("ItemName" + (int)buyItem);
			m_itemDesc.text = Localization.Get ("ItemDesc" + (int)buyItem);

			m_buyBtn.gameObject.SetActive (true);
			m_useBtn.gameObject.SetActive (false);
		}

    }

    public override void OnHide()
    {
        base.OnHide();

        MapGlobal.Blur(false);
        CameraEffectManager.Singleton.BlurGameArea(false, false, false);
    }

    public override void OnBackKey()
    {
		base.OnBackKey ();

		// The item is cleared here, and m_recommend is cleared only after the stage extension has
		// been reopened below.
		buyItem = PurchasedItem.None;

		if (m_recommend) 
		{
			UIStageInfo.ShowExtension (true, false);
			m_recommend = false;
		}
    }

    /// <summary>
    /// Closes the popup first, then finds the item's slot in PreGameItem.Items and, if it is there,
    /// selects that slot in the stage info window. In recommend mode it reopens the stage extension
    /// with a second argument of true, where OnBackKey and OnUseBtn pass false.
    /// </summary>
    private void OnClose()
    {
        CastleApplication.Singleton.mCurGameState.ClosePopUpWindow(true, false);

        int index = -1;
        for (int i = 0; i < PreGameItem.Singleton.Items.Length; i++)
        {
            if (buyItem == PreGameItem.Singleton.Items[i])
            {
                index = i;
                break;
            }
        }

        if (index >= 0)
        {
            UIStageInfo info = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            info.OnPreGameItemClick(index);
        }

		if (m_recommend) 
		{
			UIStageInfo.ShowExtension (true, true);
			m_recommend = false;
		}

		// Cleared last because the index lookup above still needs the item.
		buyItem = PurchasedItem.None;
    }

    private void OnBuyBtn()
    {
		// Copies are kept because OnClose below resets buyItem and m_recommend, and the later
		// counters and events still need both.
		PurchasedItem tempBuyItem = buyItem;
		bool tempRecommend = m_recommend;

		if ( m_recommend && GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent ("Item:Recommend:Fail5BuyItemStart:" + tempBuyItem.ToString());
		}

		int cost = CapsConfig.GameItems [(int)buyItem].Price;
		// ConsumeCoins reports whether the cost was paid. On false, nothing is added, the store
		// opens, and the return keeps this window open.
		bool flag=PaymentManager.GetInstance ().ConsumeCoins (cost);
		if (flag) 
		{
			Util.PlaySound ("Purchase");
			string stage;
			if (GameEnviroment.Instance.EnableGA) {
				stage = string.Format ("{0}Stage", GlobalVars.CurStageNum);
				GA_Wrapper.AddDesignEvent ("Item:GameBuy"+buyItem.ToString(), cost);
				GA_Wrapper.AddDesignEvent ("BuyItemByItem:"+buyItem.ToString(), cost);
				GA_Wrapper.AddDesignEvent ("BuyItemByStage:"+stage, cost);
				GA_Wrapper.AddResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", cost, "InGame", buyItem.ToString ());
				// Underscores are stripped from the item name to form the resource type of the
				// item gained.
				GA_Wrapper.AddResourceEvent (GameAnalyticsSDK.GAResourceFlowType.Source, buyItem.ToString ().Replace ("_", string.Empty), 1, "Purchase", "GamePurchase");
			}
			// Grants buyNum (3) units of the item.
			GameUserItemManager.Instance.AddItem(buyItem, buyNum, 0);

			// The head counter is refreshed only when that window is visible.
			if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameHead>().RefreshItemNum();
            }

		} else {
			UIStore.Show (m_purchaseCartType);
			return;
		}

		OnClose();
        // These counters test the saved copy because OnClose has already set buyItem to None.
        if (tempBuyItem == PurchasedItem.ItemPreGame_AddBomb)
        {
			SingletonClass<AdjustManager>.Singleton.AddCount("buy_bomb");
        }
        else if (tempBuyItem == PurchasedItem.ItemPreGame_AddEatColor)
        {
			SingletonClass<AdjustManager>.Singleton.AddCount("buy_ball");
        }
        else if (tempBuyItem == PurchasedItem.ItemPreGame_AddEatColorAndBomb)
        {
			SingletonClass<AdjustManager>.Singleton.AddCount("buy_bombball");
        }

		if ( tempRecommend && GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent ("Item:Recommend:Fail5BuyItemSuccess:" + tempBuyItem.ToString());
		}

		// The stage info window is told about the purchase by the enum member's name.
		UIStageInfo info = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
		info.OnPreGameItemPuchased (tempBuyItem.ToString ());

    }

	/// <summary>
	/// Closes the popup, reopens the stage extension and selects the item's pre-game slot. No coins
	/// or item counts change here.
	/// </summary>
	private void OnUseBtn()
	{
		if ( m_recommend && GameEnviroment.Instance.EnableGA)
		{
			GA_Wrapper.AddDesignEvent ("Item:Recommend:Fail5UseItem:" + m_itemDesc.ToString());
		}

		GameState.Instance.ClosePopUpWindow (true, true);
		UIStageInfo.ShowExtension (true, false);

		UIStageInfo info = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
		int itemIndex = GetPreItemIndex (buyItem);
		if (itemIndex >= 0) {
			info.OnPreGameItemClick(itemIndex);
		}
	}

	/// <summary>
	/// Scans PreGameItem.Singleton.Items for buyItem and returns the index of the first match, or
	/// -1 when there is none.
	/// </summary>
	private int GetPreItemIndex(PurchasedItem purchasedItem)
	{
		int index = -1;
		for (int i = 0; i < PreGameItem.Singleton.Items.Length; i++)
		{
			if (buyItem == PreGameItem.Singleton.Items[i])
			{
				index = i;
				break;
			}
		}

		return index;
	}
}
