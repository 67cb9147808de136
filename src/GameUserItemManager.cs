/*
 * Keeps the player's item inventory in four lists: permanent counts stored by item value, timed
 * items that each have their own end time, and two lists for the current round that are filled
 * from free boxes and pets. ReloadItemData loads permanent and timed items from local storage, or
 * LoadItemFromServer replaces the permanent counts, and changes to those two lists are written
 * back through Save. GetItem decides which entry a use draws from, and UseItem subtracts from it.
 * Update runs at most once a minute, drops expired timed items, raises OnItemTimeOut with them and
 * saves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GameUserItemManager : BaseManager
{
	public static string ItemEvent;

    /// <summary>
    /// Holds one entry per PurchasedItem value below None, and each entry's position equals its
    /// item value, so code here indexes it directly with (int)item.
    /// </summary>
    List<GameUserItem> m_normalItems = new List<GameUserItem>();

    /// <summary>
    /// The same item may appear several times here, once per timed grant, and each entry has its
    /// own EndTime.
    /// </summary>
    List<GameUserItem> m_timerItems = new List<GameUserItem>();

    /// <summary>
    /// This list and the pet list below are never written by Save, so their contents last only
    /// until cleared or until the manager is rebuilt.
    /// </summary>
    List<GameUserItem> m_temporaryFreeboxItem = new List<GameUserItem>();

    List<GameUserItem> m_temporaryPetItem = new List<GameUserItem>(); 

    /// <summary>
    /// The constructor assigns this, so the most recently built manager replaces any earlier one.
    /// </summary>
    public static GameUserItemManager Instance;

    public GameUserItemManager()
    {
        GameUserItemManager.Instance = this;
        ReloadItemData();
    }

    /// <summary>
    /// Builds a new manager, which registers itself as Instance. Because the new object starts with
    /// empty lists, any temporary free-box and pet items are dropped.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        new GameUserItemManager();
    }

    public static void ReLoad()
    {
        Instance = null;
        new GameUserItemManager();
    }


    /// <summary>
    /// Only the permanent and timed lists are cleared and reloaded here, so temporary items in this
    /// object survive a reload.
    /// </summary>
    public void ReloadItemData()
    {
        m_timerItems.Clear();
        m_normalItems.Clear();

        //读取无限时间道具
        var freeItems = new int[TypeExtend.ToInt(PurchasedItem.None)];

        // Without a stored key, the zero-filled array is used, which gives every item a permanent
        // entry with count 0.
        if (DB.HasKey("FreeItems"))
        {
            freeItems = DB.GetIntArray("FreeItems", 0, TypeExtend.ToInt(PurchasedItem.None));
        }

		// Writing the array back makes sure the FreeItems key exists before it is read as a string
		// at the end of this method.
		DB.SetIntArray("FreeItems", freeItems);

        for (int i = 0; i < freeItems.Length; i++)
        {
            m_normalItems.Add(new GameUserItem() { Count = freeItems[i], Type = UserItemType.Normal, Item = (PurchasedItem)i });
        }

        //读取限时道具
        var list = new List<string>();

        if (DB.HasKey("TimerItems"))
        {
            // Each record has the form "item|count|endtime", as written by Save.
            list = DB.GetStringArray("TimerItems", '$').ToList();

            foreach (var key in list)
            {
                // A record with fewer than three '|'-separated fields makes the indexing below
                // throw.
                var items = key.Split('|');

                m_timerItems.Add(new GameUserItem()
                {
                    Item = (PurchasedItem)items[0].ToInt(),
                    Count = items[1].ToInt(),
                    EndTime = items[2].ToDate(),
                    Type = UserItemType.Time
                });
            }
		}

		LocalUser.Current.FreeItems = DB.GetString ("FreeItems");
    }

    /// <summary>
    /// Replaces only the permanent counts, using each array index as the item value. Timed and
    /// temporary items are kept, and the result is saved at once.
    /// </summary>
    public void LoadItemFromServer(int[] items)
    {
        m_normalItems.Clear();

        for (int i = 0; i < items.Length; i++)
        {
            m_normalItems.Add(new GameUserItem() { Count = items[i], Type = UserItemType.Normal, Item = (PurchasedItem)i });
        }

        Save();
    }

    /// <summary>
    /// Handlers receive the shared m_removeitems list before those items are removed. The list is
    /// cleared right after, so a handler must copy it to keep it.
    /// </summary>
    public event Action<List<GameUserItem>> OnItemTimeOut;

	// 获得某种类型的道具数据
    public GameUserItem GetItem(PurchasedItem item)
    {
        // Picks the entry in this order: free-box item, pet item, timed item with the least time
        // left, then the permanent entry. Only the temporary and timed lookups skip entries whose
        // count is 0.
        GameUserItem _item = null;

        //临时免费礼包
		if (m_temporaryFreeboxItem.Count > 0) {
			_item = m_temporaryFreeboxItem.FirstOrDefault (p => p.Item == item && p.Count > 0);

            if (_item != null)
				return _item;
		}
			
		//临时宠物道具
		if (m_temporaryPetItem.Count > 0) {
			_item = m_temporaryPetItem.FirstOrDefault (p => p.Item == item && p.Count > 0);

			if (_item != null)
				return _item;
		}

        //优先使用限时道具
		if (m_timerItems.Count > 0) {
			_item = GetTimeItem (item);

            if (_item != null)
				return _item;
        }

        //不是限时道具，则使用无限道具
        var itemNum = (int)item;

        // The permanent entry is returned even when its count is 0; UseItem then rejects it
        // through its count check.
        if (itemNum >= 0 && itemNum < m_normalItems.Count)
        {
            return m_normalItems[itemNum];
        }

        return null;
    }

    /// <summary>
    /// Among timed entries for this item with a positive count, returns the one with the least
    /// LeftTime. For example, entries with 2 hours and 30 minutes left give the 30-minute one.
    /// Expired entries have a LeftTime of zero, so they are picked first until Update removes them.
    /// </summary>
    public GameUserItem GetTimeItem(PurchasedItem item)
    {
        GameUserItem _item = null;

        for (int i = 0; i < m_timerItems.Count; i++)
        {
            var timeItem = m_timerItems[i];

            if (timeItem.Item == item && timeItem.Count > 0)
            {
                if (_item == null)
                {
                    _item = timeItem;
                }
                else
                {
                    // Because the comparison is strict, a tie keeps the earlier entry in the list.
                    if (_item.LeftTime > timeItem.LeftTime)
                    {
                        _item = timeItem;
                    }
                }
            }
        }

        return _item;
    }

	public void AddTemporaryFreeBoxItem(PurchasedItem item,int count = 1)
    {
		// Matches regardless of count, so an emptied entry is topped up instead of added again.
		// The same holds for pet items below.
		var _item = m_temporaryFreeboxItem.FirstOrDefault (p => p.Item == item);
		if (_item != null) {
			_item.Count += count;
		} else {
			m_temporaryFreeboxItem.Add (new GameUserItem(){ Count = count,Item = item, Type = UserItemType.FreeBox });
		}    
    }

	public void AddTemporaryPetItem(PurchasedItem item,int count = 1)
	{
		var _item = m_temporaryPetItem.FirstOrDefault (p => p.Item == item);
		if (_item != null) {
			_item.Count += count;
		} else {
			m_temporaryPetItem.Add (new GameUserItem(){ Count = count,Item = item,Type = UserItemType.PetItem});
		}
	}

    /// <summary>
    /// Returns counts in item order, the same layout that LoadItemFromServer takes and that Save
    /// stores.
    /// </summary>
    public int[] GetNormalItems()
    {
        return m_normalItems.Select(p => p.Count).ToArray();
    }

    public void ClearTemporaryFreeBoxItem()
    {
        m_temporaryFreeboxItem.Clear();
    }

    public void ClearTemporaryPetItem()
    {
        m_temporaryPetItem.Clear();
    }

    public void AddItem(GameRewards.RewardValue reward)
    {
        AddItem(reward.ItemId, reward.Value);
    }

    /// <summary>
    /// UserData is updated first, and then the local lists are updated.
    /// </summary>
    public void AddItem(PurchasedItem item, int count = 1, int timelimit = 0)
    {
        //增加玩家数据里的道具数量
        SingletonClass<UserData>.Instance.AddItem(item, count);

        Debug.Log("AddItem Item = "+ item.ToString()+" count = "+count+" timelimit="+timelimit);

        //根据道具类型添加不同的道具
        if (timelimit > 0)//限时道具
        {
            // Every timed grant becomes a separate entry. For example, a timelimit of 24 expires
            // 24 hours after GlobalVars.TimeUtcNow.
            m_timerItems.Add(new GameUserItem()
            {
                Count = count,
                EndTime = GlobalVars.TimeUtcNow.AddHours(timelimit),
                Item = item,
                Type = UserItemType.Time
            });
        }
        else //无限时道具
        {
            // Relies on a permanent entry existing at the item's index.
            GameUserItem gUserItem = m_normalItems[(int)item];
            gUserItem.Count += count;
        }

        Save();
    }

    public enum UserItemType
    {
        Normal = 0,
        Time = 1,
        PetItem = 2, //宠物的道具（限本轮
        FreeBox = 3, //商店打折礼包（限本轮
    }

    public class GameUserItem
    {
        public PurchasedItem Item { get; set; }
        public int Count { get; set; }

        public UserItemType Type { get; set; }

        /// <summary>
        /// Only Time entries report a remaining time, and it is clamped at zero. Every other type
        /// always reports zero.
        /// </summary>
        public TimeSpan LeftTime
        {
            get
            {
                if (Type == UserItemType.Time)
                {
                    var time = EndTime - GlobalVars.TimeUtcNow;

                    if (time > TimeSpan.Zero)
                    {
                        return time;
                    }
                    else
                    {
                        return TimeSpan.Zero;
                    }
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        public GameItem ItemData
        {
            get { return CapsConfig.GameItems[Item.ToInt()]; }
        }

        /// <summary>
        /// Stays at DateTime.MinValue unless it is set, which happens here only for Time entries.
        /// </summary>
        public DateTime EndTime { get; set; }
    }

    private int GetItemCount(PurchasedItem item, List<GameUserItem> list)
    {
        int count = 0;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                count += list[i].Count;
            }
        }

        return count;
    }

    /// <summary>
    /// Timed entries are counted even when expired but not yet removed by Update. Temporary items
    /// count only in the three listed game modes.
    /// </summary>
    public int GetItemCount(PurchasedItem item)
    {
        int count = GetItemCount(item, m_normalItems);

        count += GetItemCount(item, m_timerItems);

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
			GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
			GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
			count += GetItemCount (item, m_temporaryFreeboxItem);
			count += GetItemCount (item, m_temporaryPetItem);
		}

        return count;
    }

    /// <summary>
    /// For the Normal type this returns the item's count. For other types it counts matching
    /// entries rather than summing them, so two timed entries holding 3 and 1 give 2.
    /// </summary>
    public int GetItemCountByItemType(PurchasedItem item,UserItemType type)
    {
        if (type == UserItemType.Normal)
        {
            return m_normalItems[(int)item].Count;
        }
        else if (type == UserItemType.Time)
        {
            int count = 0;
			for (int i = 0; i < m_timerItems.Count; i++) {
				if (m_timerItems [i].Item == item) {
					count++;
				}
			}
			return count;
        }
        else if(type == UserItemType.FreeBox)
        {
			int count = 0;
			for (int i = 0; i < m_temporaryFreeboxItem.Count; i++) {
				if (m_temporaryFreeboxItem [i].Item == item) {
					count++;
				}
			}
			return count;
        }
        else if (type == UserItemType.PetItem)
        {
			int count = 0;
			for (int i = 0; i < m_temporaryPetItem.Count; i++) {
				if (m_temporaryPetItem [i].Item == item) {
					count++;
				}
			}
			return count;
        }

        return 0;
    }

    //获得指定类型的道具个数
    public int GetItemCountByItemType(UserItemType type)
    {
        // Unlike the per-item overload, this sums Count across every entry of the type.
        if (type == UserItemType.Normal)
        {
            return m_normalItems.Sum(p => p.Count);
        }
        else if (type == UserItemType.Time)
        {
            return m_timerItems.Sum(p => p.Count);
        }
        else if (type == UserItemType.FreeBox)
        {
            return m_temporaryFreeboxItem.Sum(p => p.Count);
        }
        else if (type == UserItemType.PetItem)
        {
            return m_temporaryPetItem.Sum(p => p.Count);
        }

        return 0;
    }

    /// <summary>
    /// Sets the count outright instead of adding to it, and does not update UserData.
    /// </summary>
    public void RefreshItem(PurchasedItem item,int count = 1)
    {
        GameUserItem it = m_normalItems[(int)item];
        it.Count = count;
        Save();
    }

    /// <summary>
    /// Timed items come first, grouped by the BagOrder of store items, with the soonest-expiring
    /// first in each group; expired or empty entries are left out. Permanent items with a positive
    /// count follow, sorted by BagOrder.
    /// </summary>
    public List<GameUserItem> GetBagItems()
    {
        var alllist = new List<GameUserItem>();

	    var items = CapsConfig.GameItems.Where(p => p.IsStore).OrderBy(p=>p.BagOrder);

        foreach (var item in items)
        {
            alllist.AddRange(m_timerItems.Where(p => p.Item == item.Item && p.LeftTime > TimeSpan.Zero && p.Count > 0).OrderBy(p=>p.LeftTime));
        }

        var allitems = m_normalItems.Where(p => (p.ItemData.IsStore || p.ItemData.BagOrder > 0) && p.Count > 0).OrderBy(p => p.ItemData.BagOrder).ToList();

        alllist.AddRange(allitems);

		return alllist;
    }

    /// <summary>
    /// Draws only from the single entry GetItem picks. With 1 free-box item and 5 permanent ones,
    /// using 2 returns false even though 6 are held.
    /// </summary>
    public bool UseItem(PurchasedItem item, int count = 1)
    {
        if (item == PurchasedItem.None)
            return false;

        var findItem = GetItem(item);

        if (findItem == null)
            return false;
        
        if (findItem.Count >= count)
        {

			findItem.Count -= count;

			// Only Time and Normal uses are reported, added to statistics, saved and passed on to
			// UserData. Free-box and pet uses touch only analytics and the pet.
			if (findItem.Type == UserItemType.Time || findItem.Type == UserItemType.Normal) {
				Match3Application.Singleton.SubmitUseItemData (item.ToString ());

				LocalUser.Current.GameStatistics.UsedItems[(int)item] = LocalUser.Current.GameStatistics.UsedItems [(int)item] + count;

				Save ();

				SingletonClass<UserData>.Singleton.UseItem(item, count);
			} else if (findItem.Type == UserItemType.FreeBox) {
				if (GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent ("Logic:Use Free" + findItem.Item.ToString () + "in stage " + GlobalVars.CurStageNum);
				}
			} else if (findItem.Type == UserItemType.PetItem) {
				var pet = PetManager.Singleton.GetPetByItem (item);

				// Using a pet's item resets that pet's collected power.
				pet.collectPower = 0;

				if (GameEnviroment.Instance.EnableGA) {
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent ("Pet:" + pet.petData.id.ToString () + "_Used");
				}
			}

            return true;
        }

        return false;
    }

    /// <summary>
    /// Permanent counts go into an array of length None, indexed by item value. Timed entries with
    /// a positive count are joined with '$'. When none are left, the key is deleted so
    /// ReloadItemData finds nothing.
    /// </summary>
    public void Save()
    {
        var freeItems = new int[TypeExtend.ToInt(PurchasedItem.None)];

        List<string> list = new List<string>();

        foreach (var item in m_normalItems)
        {
			if (item.Type == UserItemType.Normal)
			{
				freeItems [item.Item.ToInt ()] = item.Count;
			}
        }

        foreach (var item in m_timerItems)
        {
            if (item.Count > 0)
            {
                // EndTime is written with its default string form, and ReloadItemData reads it
                // back with ToDate.
                list.Add(item.Item.ToInt() + "|" + item.Count + "|" + item.EndTime);
            }
        }

        DB.SetIntArray("FreeItems",freeItems);

        if (list.Count > 0)
        {
            DB.SetStringArray("TimerItems", '$', list.ToArray());
        }
        else
        {
            DB.DeleteKey("TimerItems");
        }

        DB.Save();
    }

    /// <summary>
    /// Holds the startup-relative time of the last expiry scan in seconds. Because it starts at 0,
    /// the first scan runs only after 60 seconds of uptime.
    /// </summary>
    float lastUpdateTime = 0;

    public void Update()
    {
        if (Timer.GetSysTimeSinceStartUp() - lastUpdateTime > 60)
            lastUpdateTime = Timer.GetSysTimeSinceStartUp();
        else
            return;

        bool timeOut = false;

        for (int i = 0; i < m_timerItems.Count; i++)
        {
            var item = m_timerItems[i];

            // Entries whose EndTime was never set are skipped.
            if (item.EndTime != DateTime.MinValue && item.LeftTime == TimeSpan.Zero)
            {
                timeOut = true;

                // Expired entries are gathered separately because removing them inside this index
                // loop would skip elements.
                m_removeitems.Add(item);
            }
        }

        if(timeOut)
        {
            if (OnItemTimeOut != null)
            {
                OnItemTimeOut(m_removeitems);
            }
            foreach (var item in m_removeitems)
            {
                m_timerItems.Remove(item);
            }

            m_removeitems.Clear();

            Save();
        }
    }

    List<GameUserItem> m_removeitems = new List<GameUserItem>();

}
