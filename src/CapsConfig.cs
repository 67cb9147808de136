using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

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

/// <summary>
/// The game's tuning, loaded from the config files in Resources/Config (through ResourceManager,
/// so a config downloaded from the server takes the place of the shipped one):
/// "CapsConfig" (key=value: stage count, heart interval, board speeds... and the values that
/// CustomConfig.Init reads), "GameItems", "GameItemPacks", "GiftBags", "HardScores", "PayScores"
/// and "LevelMap" (one row a line, columns split by tabs, "//" lines are comments).
/// </summary>
public class CapsConfig
{
    public static CapsConfig Instance;

    public static int TotalStageCount;
    public static float BombEffectInterval;

    /// <summary>
    /// The effects played when the board is shuffled and when a special block is made.
    /// </summary>
    public const string ResortInEffect = "ResortInEffect";
    public const string AddSpecialEffect = "AddSpecialEffect";

    /// <summary>
    /// One a PurchasedItem, at the index of its number: GameItems[(int)item].
    /// </summary>
    public static List<GameItem> GameItems = new List<GameItem>();

    /// <summary>
    /// One a PurchasedItemPack, at the index of its number.
    /// </summary>
    public static List<GameItemPack> GameItemPacks = new List<GameItemPack>();

    public static List<GiftBag> GiftBags = new List<GiftBag>();

    /// <summary>
    /// 1 while playing, 0 while the game is paused.
    /// </summary>
    public float GameSpeed = 1;

    /// <summary>
    /// Board motion, in blocks per second (and per second squared for the drop).
    /// </summary>
    public float SlideSpeed;
    public float DropSpeed;
    public float DropAcc;
    public float EatTime;

    /// <summary>
    /// Seconds for a heart to come back, and the seconds a VIP saves on it.
    /// </summary>
    public int GetHeartInterval;
    public int VipReduceGetHeartTime;

    public int OpenChallengeStageNum;
    public int OpenDailyRewardsStageNum;

    /// <summary>
    /// Seconds between two full-screen ads.
    /// </summary>
    public float ShowFullScreenADInterval;

    /// <summary>
    /// Stage number (with the E/H/B/C variant letters) to the stage file bound to it.
    /// </summary>
    public Dictionary<string, LevelMapItem> LevelMap = new Dictionary<string, LevelMapItem>();
    public Dictionary<HardScores, HardScoreItem> HardScoresMap = new Dictionary<HardScores, HardScoreItem>();
    public Dictionary<PayScores, PayScoreItem> PayScoresMap = new Dictionary<PayScores, PayScoreItem>();

    /// <summary>
    /// Becomes Instance and reads "CapsConfig", then has CustomConfig read its part of it.
    /// </summary>
    public CapsConfig()
    {
        Instance = this;

        ConfigOperator config = new ConfigOperator("CapsConfig");
        config.Read();
        TotalStageCount = config.GetIntValue("TotalStageCount");
        GetHeartInterval = config.GetIntValue("GetHeartInterval");
        OpenChallengeStageNum = config.GetIntValue("OpenChallengeStageNum");
        OpenDailyRewardsStageNum = config.GetIntValue("OpenDailyRewardsStageNum");
        ShowFullScreenADInterval = config.GetFloatValue("ShowFullScreenADInterval");
        SlideSpeed = config.GetFloatValue("SlideSpeed");
        DropSpeed = config.GetFloatValue("DropSpeed");
        DropAcc = config.GetFloatValue("DropAcc");
        EatTime = config.GetFloatValue("EatTime");

        CustomConfig.Init(config);
    }

    /// <summary>
    /// "GameItems": item name, price in coins, unlock count, unlock stage, in store (0/1), store
    /// order, bag order, usable in the bag (0/1), time limit in hours. Items with no row are free
    /// and out of the store.
    /// "GameItemPacks": pack name, pay index, money price, coin price, the items given.
    /// </summary>
    public void LoadItems()
    {
        GameItems = new List<GameItem>();
        for (int i = 0; i < (int)PurchasedItem.None; i++)
        {
            GameItems.Add(new GameItem { Item = (PurchasedItem)i });
        }
        LoadConfigFile("GameItems", values =>
        {
            PurchasedItem id = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), values[0]);
            GameItem item = GameItems[(int)id];
            item.Price = ParseInt(values[1]);
            item.UnLockNum = ParseInt(values[2]);
            item.UnLockStage = ParseInt(values[3]);
            item.IsStore = ParseInt(values[4]) != 0;
            item.StoreOrder = ParseInt(values[5]);
            item.BagOrder = ParseInt(values[6]);
            item.UseInBag = ParseInt(values[7]) != 0;
            item.TimeLimit = ParseInt(values[8]);
        });

        GameItemPacks = new List<GameItemPack>();
        for (int i = 0; i < (int)PurchasedItemPack.None; i++)
        {
            GameItemPacks.Add(new GameItemPack { items = new GameRewards() });
        }
        LoadConfigFile("GameItemPacks", values =>
        {
            PurchasedItemPack id = (PurchasedItemPack)Enum.Parse(typeof(PurchasedItemPack), values[0]);
            GameItemPack pack = GameItemPacks[(int)id];
            pack.PayIndex = ParseInt(values[1]);
            pack.Price = ParseFloat(values[2]);
            pack.Coin = ParseInt(values[3]);
            pack.items = TranslateStrToRewards(values[4]);
        });
    }

    /// <summary>
    /// "GiftBags": id, name, type, pay index, pay type, price, price paid, how many times it can be
    /// bought (-1: no limit), order, background image, open (0/1), shown in the store (0/1),
    /// discounts ("0.5,0.3"), rewards.
    /// </summary>
    public void LoadGiftBag()
    {
        GiftBags = new List<GiftBag>();
        LoadConfigFile("GiftBags", values =>
        {
            GiftBag bag = new GiftBag();
            bag.Id = ParseInt(values[0]);
            bag.Name = values[1];
            bag.type = ParseInt(values[2]);
            bag.PayIndex = ParseInt(values[3]);
            bag.PayType = ParseInt(values[4]);
            bag.Price = ParseFloat(values[5]);
            bag.PayPrice = ParseFloat(values[6]);
            bag.BuyCount = ParseInt(values[7]);
            bag.Order = ParseInt(values[8]);
            bag.ImgBg = values[9];
            bag.IsOpen = ParseInt(values[10]) != 0;
            bag.ShowInStore = ParseInt(values[11]) != 0;
            string[] discounts = values[12].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            bag.Discount = new float[discounts.Length];
            for (int i = 0; i < discounts.Length; i++)
            {
                bag.Discount[i] = ParseFloat(discounts[i]);
            }
            bag.Rewards = TranslateStrToRewards(values[13]);
            GiftBags.Add(bag);
        });
    }

    /// <summary>
    /// "HardScores": reason, value the first time, value when repeated, repeatable (0/1).
    /// </summary>
    public void LoadHardScores()
    {
        HardScoresMap = new Dictionary<HardScores, HardScoreItem>();
        LoadConfigFile("HardScores", values =>
        {
            HardScores reason = (HardScores)Enum.Parse(typeof(HardScores), values[0]);
            HardScoresMap[reason] = new HardScoreItem
            {
                val = ParseFloat(values[1]),
                valWhenRepeat = ParseFloat(values[2]),
                repeatAble = ParseInt(values[3]) != 0
            };
        });
    }

    /// <summary>
    /// "PayScores": reason, value the first time, value when repeated, repeatable (0/1).
    /// </summary>
    public void LoadPayScores()
    {
        PayScoresMap = new Dictionary<PayScores, PayScoreItem>();
        LoadConfigFile("PayScores", values =>
        {
            PayScores reason = (PayScores)Enum.Parse(typeof(PayScores), values[0]);
            PayScoresMap[reason] = new PayScoreItem
            {
                val = ParseFloat(values[1]),
                valWhenRepeat = ParseFloat(values[2]),
                repeatAble = ParseInt(values[3]) != 0
            };
        });
    }

    /// <summary>
    /// "LevelMap": stage key ("12", "12E", "12H", "12B"...), stage file, step change.
    /// </summary>
    public void LoadLevelMap()
    {
        LevelMap = new Dictionary<string, LevelMapItem>();
        LoadConfigFile("LevelMap", values =>
        {
            LevelMap[values[0]] = new LevelMapItem
            {
                fileName = values[1],
                stepChange = values.Length > 2 ? ParseInt(values[2]) : 0
            };
        });
    }

    /// <summary>
    /// Calls onRow with the columns of each row of the config file (split by tabs, runs of tabs
    /// count as one) and onComment with each "//" line; blank lines are skipped. No file, no call.
    /// </summary>
    public static void LoadConfigFile(string fileName, Action<string[]> onRow, Action<string> onComment = null)
    {
        string text = ResourceManager.Singleton.LoadTextFile(fileName);
        if (string.IsNullOrEmpty(text))
        {
            Debug.LogWarning("Config " + fileName + " not found");
            return;
        }
        using (StringReader reader = new StringReader(text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }
                if (trimmed.StartsWith("//"))
                {
                    if (onComment != null)
                    {
                        onComment(trimmed);
                    }
                    continue;
                }
                string[] values = trimmed.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = values[i].Trim();
                }
                onRow(values);
            }
        }
    }

    /// <summary>
    /// The int list of a config value, e.g. "5,10,20".
    /// </summary>
    public static int[] LoadConfigArray(ConfigOperator config, string key)
    {
        return ParseStringToIntArray(config.GetStringValue(key));
    }

    /// <summary>
    /// "3,7" gives [3, 7]; empty entries are skipped, an empty text gives an empty array.
    /// </summary>
    public static int[] ParseStringToIntArray(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return new int[0];
        }
        string[] parts = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        List<int> values = new List<int>();
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i].Trim();
            if (part.Length > 0)
            {
                values.Add(ParseInt(part));
            }
        }
        return values.ToArray();
    }

    /// <summary>
    /// Rewards written as entries split by ',': "gold:100", "star:3", "petpoint:5", "gift:1", or an
    /// item "ItemInGame_Hammer:2" (with ":24" after it for an item that lasts 24 hours).
    /// E.g. "gold:500,ItemInGame_Hammer:1".
    /// </summary>
    public static GameRewards TranslateStrToRewards(string value)
    {
        GameRewards rewards = new GameRewards();
        if (string.IsNullOrEmpty(value))
        {
            return rewards;
        }
        string[] entries = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < entries.Length; i++)
        {
            string[] parts = entries[i].Trim().Split(':');
            GameRewards.RewardValue reward = new GameRewards.RewardValue();
            reward.ItemId = PurchasedItem.None;
            GameRewardType type;
            PurchasedItem item;
            if (Enum.TryParse(parts[0], true, out type) && !Enum.IsDefined(typeof(PurchasedItem), parts[0]))
            {
                reward.Type = type;
            }
            else if (Enum.TryParse(parts[0], false, out item))
            {
                reward.Type = GameRewardType.Item;
                reward.ItemId = item;
                if (parts.Length > 2)
                {
                    reward.TimeLimit = ParseInt(parts[2]);
                }
            }
            else
            {
                throw new FormatException("Unknown reward \"" + entries[i] + "\"");
            }
            reward.Value = parts.Length > 1 ? ParseInt(parts[1]) : 1;
            rewards.Items.Add(reward);
        }
        return rewards;
    }

    private static int ParseInt(string value)
    {
        return int.Parse(value.Trim(), CultureInfo.InvariantCulture);
    }

    private static float ParseFloat(string value)
    {
        return float.Parse(value.Trim(), CultureInfo.InvariantCulture);
    }
}
