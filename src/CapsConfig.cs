using UnityEngine;
using System.Collections.Generic;

public class  GameRewards {
	public class RewardValue {
		public GameRewardType Type {
			get;
			set;
		}
		public int Value {
			get;
			set;
		}

		public PurchasedItem ItemId {
			get;
			set;
		}

		public int TimeLimit {
			get;
			set;
		}

		public RewardValue() {
		}

		public RewardValue(RewardValue copy) {
			Type = copy.Type;
			Value = copy.Value;
			ItemId = copy.ItemId;
			TimeLimit = copy.TimeLimit;
		}
	}

	public List<RewardValue> Items {
		get;
		set;
	}

	public GameRewards() {
		Items = new List<RewardValue>();
	}

	/// <summary>
	/// Deep copy: each RewardValue is duplicated, so editing the copy leaves the source untouched.
	/// </summary>
	public GameRewards(GameRewards copy) {
		Items = new List<RewardValue>();
		for (int i = 0; i < copy.Items.Count; ++i) {
			Items.Add(new RewardValue(copy.Items[i]));
		}
	}
}

public class GiftBag
{
	public int Id;
	public float PayPrice;
	public string Name;
	public int type;
	public int BuyCount;
	public string ImgBg;
	public int Order;
	public int PayType;
	public float Price;
	public GameRewards Rewards;
	public int PayIndex;
	public bool IsOpen;
	public float[] Discount;

    public bool ShowInStore { get; set; }

	public int GetHasBuyCount() {
		// Ids outside the purchase-count array count as never bought.
		if (Id < 0 || Id >= LocalUser.Current.HasBuyGiftBags.Length) {
			return 0;
		}
		return LocalUser.Current.HasBuyGiftBags [Id];
	}


	public bool IsAvailable() {
		if (IsOpen) {
			// A BuyCount of -1 means unlimited purchases.
			if (BuyCount == -1 || GetHasBuyCount() < BuyCount) {
				PaymentManager.PaymentItem item = PaymentManager.GetInstance().GetPaymentItemByIndex (PayIndex);

				// Also requires a payment entry at PayIndex with at least one sub item.
				if (item != null && item.SubItems.Count > 0) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unknown ids report unavailable; the first bag with a matching Id decides.
	/// </summary>
	public static bool IsGiftBagAvailable(int id) {
		for (int i = 0; i < CapsConfig.GiftBags.Count; ++i) {
			GiftBag bag = CapsConfig.GiftBags[i];
			if (bag.Id == id) {
				return bag.IsAvailable();
			}
		}
		return false;
	}
}

public class HardStage
{
    public int StageNum;
    public GameRewards Rewards;
}

public class GameItem
{
	public PurchasedItem Item;
	public int Price;
	public int UnLockNum;
	public int UnLockStage;
    public bool IsStore;
    public int StoreOrder;
	public int BagOrder;
	public bool UseInBag;
	public int TimeLimit;
}
