/*
 * Tracks stars, coins and item counts as local values plus deltas against the last server
 * snapshot, persisting them through DB. SyncDataFromServer compares local values with server plus
 * delta; on a mismatch the server value wins and the delta is zeroed, and a star or coin mismatch
 * also refreshes the menu. UploadUserData pushes the local values and only its success callback
 * clears the deltas, so a failed upload keeps them for the next sync. Star and coin deltas hold
 * local minus server, while the item delta holds server minus local: UseItem adds count and
 * AddItem subtracts it.
 */
using UnityEngine;

public class UserData : SingletonClass<UserData>
{
	const string STAR_LOCAL_CHANGE_KEY = "UserDataStar_LocalChange";
	const string COIN_LOCAL_CHANGE_KEY = "UserDataCoin_LocalChange";
	const string ITEM_LOCAL_CHANGE_KEY = "UserDataItem_LocalChange";
	const string STAR_KEY = "UserDataStar";
	
	int m_star;
	int m_starLocalChange;
	int m_coinLocalChange;
	/// <summary>
	/// Per-item delta indexed by (int)PurchasedItem; UseItem and AddItem build 30-slot arrays, so
	/// item values must be below 30.
	/// </summary>
	int[] m_localItemsChange;

	public UserData()
	{
		m_star = DB.GetInt(STAR_KEY);
		m_starLocalChange= DB.GetInt(STAR_LOCAL_CHANGE_KEY);
		m_coinLocalChange = DB.GetInt(COIN_LOCAL_CHANGE_KEY);
		
		m_localItemsChange = Util.ParseStringToIntArray(DB.GetString(ITEM_LOCAL_CHANGE_KEY), new string[] { "|" });   
	}

	public int Star
	{
		get
		{
			return m_star;
		}
		set
		{
			// Example: star 10, delta 0, set to 15 makes delta 5, so server 10 + 5 still equals
			// the local 15 at the next sync.
			m_starLocalChange += value - m_star;
			DB.SetInt(STAR_LOCAL_CHANGE_KEY, m_starLocalChange);
			
			m_star = value;
			DB.SetInt(STAR_KEY, m_star);
		}
	}

	public void ClearData()
	{
		// Zeros local values and deltas, including coins on LocalUser, then SaveData writes them
		// back.
		m_star = 0;
		m_starLocalChange = 0;
		m_coinLocalChange = 0;
		m_localItemsChange = new int[0];
		DB.DeleteKey(ITEM_LOCAL_CHANGE_KEY);
		LocalUser.Current.Coins = 0;
		SaveData();
	}


	public void CheckDataUpdate()
	{
		int clientVersion = DB.GetInt("ClientVersion");

		// Converts older saves to the delta form as if the server held nothing, so the first sync
		// keeps the data: 12 stars give a star delta of 12, and 3 free items of one kind give an
		// item delta of -3.
		if (clientVersion != 0 && clientVersion < 153122)
		{
			//更新挑战模式
			DB.DeleteKey("HasOpenChallenge");
			ChallengeManager.HasOpenChallenge = 0;

			//数据同步, 将几个特殊数据先转换为本地数据
			m_star = DB.GetInt("TotalStar");
			DB.DeleteKey("TotalStar");
			DB.SetInt(STAR_KEY, m_star);
			m_starLocalChange = m_star;
			DB.SetInt(STAR_LOCAL_CHANGE_KEY, m_starLocalChange);

			m_coinLocalChange = DB.GetInt("Coins");
			DB.SetInt(COIN_LOCAL_CHANGE_KEY, m_coinLocalChange);

			string itemStr = DB.GetString("FreeItems");
			int[] itemArray = Util.ParseStringToIntArray(itemStr, new string[] { "|" });
			m_localItemsChange = new int[30];
			for (int i = 0; i < itemArray.Length && i < m_localItemsChange.Length; i++)
			{
				m_localItemsChange[i] = -itemArray[i];
			}

			DB.SetIntArray(ITEM_LOCAL_CHANGE_KEY, m_localItemsChange);
		}

		//1.8 的1.7的城堡修复问题
		if (clientVersion != 0 && clientVersion <= 183122 && DB.GetInt("CastleMissionChapter") == 3)
		{
			DB.SetInt("CastleMissionMajorProgress", 1);
			DB.SetInt("CastleMission_DataErrorBefore1.8", 1);
			DB.DeleteKey("CastleMissionFinished");
		}
	}

	public void SyncDataFromServer()
	{
		bool updateUI = false;

		//星星
		if (m_star != LocalUser.Current.Star_Server + m_starLocalChange)
		{							
			Debug.Log(string.Format("sync star:{0},{1},{2}", LocalUser.Current.Star_Server, m_star, m_starLocalChange));
			updateUI = true;

			//将本地星星数修改为服务器的值
			m_star = LocalUser.Current.Star_Server;
			m_starLocalChange = 0;

			DB.SetInt(STAR_KEY, m_star);
			DB.SetInt(STAR_LOCAL_CHANGE_KEY, m_starLocalChange);
		}

		//金币
		if (LocalUser.Current.Coins != LocalUser.Current.Coins_Server + m_coinLocalChange)
		{
            Debug.Log(string.Format("sync coin:{0},{1},{2}", LocalUser.Current.Coins_Server, LocalUser.Current.Coins, m_coinLocalChange));
			updateUI = true;

			//将本地金币数修改为服务器的值
			LocalUser.Current.Coins = LocalUser.Current.Coins_Server;
			m_coinLocalChange = 0;

			DB.SetInt(COIN_LOCAL_CHANGE_KEY, m_coinLocalChange);
			DB.SetInt("Coins", LocalUser.Current.Coins);

			PaymentManager.GetInstance().ReloadCoins();
		}

		//道具
		bool itemDirty = false;
		// FreeItems plus the item delta reconstructs the server counts: 5 held after using 2 and
		// adding 1 gives 5 + 2 - 1 = 6 expected from the server.
		int[] itemChange = Util.ParseStringToIntArray(DB.GetString("FreeItems"), new string[] { "|" });
        itemChange = Util.ArrayAdd(itemChange, m_localItemsChange);
		int[] serverItems = Util.ParseStringToIntArray(LocalUser.Current.Items_Server, new string[] { "|" });
        // Runs to the longer array; ArrayValueEqual reads missing slots as 0, so [2,0] and [2]
        // count as equal.
        for (int i = 0; i < itemChange.Length || i < serverItems.Length; i++)
		{
			if (!Util.ArrayValueEqual(itemChange, serverItems, i))
			{
				itemDirty = true;
				break;
			}
		}
		if (itemDirty)
		{
			m_localItemsChange = new int[0];
			DB.DeleteKey(ITEM_LOCAL_CHANGE_KEY);

			DB.SetString("FreeItems", LocalUser.Current.Items_Server);

			GameUserItemManager.Instance.ReloadItemData();
		}

		if (updateUI)
		{
			SingletonClass<HudManager>.Instance.RefreshMenu();
		}
	}

	public void SaveData()
	{		
		DB.SetInt(STAR_KEY, m_star);
		DB.SetInt(STAR_LOCAL_CHANGE_KEY, m_starLocalChange);
		

		 DB.SetInt(COIN_LOCAL_CHANGE_KEY, m_coinLocalChange);			
		 DB.SetInt("Coins", LocalUser.Current.Coins);
         
        PaymentManager.GetInstance().ReloadCoins();
		 
	}

	public void UploadUserData()
	{
		// save all the data to local first, in order to make sure the newest data will be  udpate to server
		SingletonClass<SelectMission>.Singleton.SaveSelect();
		SingletonClass<MemoryMission>.Singleton.SaveData();
		SingletonClass<BuildingManager>.Singleton.SaveData();
		SingletonClass<CastleMissionManager>.Singleton.SaveData();


		// Local values become the server snapshot before upload, so after success the zeroed
		// deltas still give local = server + 0.
		LocalUser.Current.Star_Server = m_star;
        LocalUser.Current.Coins_Server = LocalUser.Current.Coins;
        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
		LocalUser.Current.Items_Server = LocalUser.Current.FreeItems;
        // No failure callback is passed, so on failure the deltas and stored change keys stay as
        // they were.
        CloudLoginManager.Instance.UploadUserData(UploadUserDataSuccess, null);
	}

	void UploadUserDataSuccess()
	{
		m_starLocalChange= 0;
		m_coinLocalChange = 0;
        m_localItemsChange = new int[0]; 

		DB.DeleteKey(ITEM_LOCAL_CHANGE_KEY);
        SaveData();

		if (DB.HasKey("CastleMission_DataErrorBefore1.8"))
		{
			DB.DeleteKey("CastleMission_DataErrorBefore1.8");
		}
	}

	public void ConsumeCoins(int count)
	{
		m_coinLocalChange += -count;
		DB.SetInt(COIN_LOCAL_CHANGE_KEY, m_coinLocalChange);
	}
    
	public void AddCoins(int count)
    {
        m_coinLocalChange += count;
        DB.SetInt(COIN_LOCAL_CHANGE_KEY, m_coinLocalChange);
    }

	public void UseItem(PurchasedItem item, int count = 1)
	{
        if (GameEnviroment.Instance.EnableGA)
        {
            string flowName;
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                flowName = string.Format("UseItem_Stage{0}:", GlobalVars.CurStageNum);
            }
            else
            {
                flowName = string.Format("UseItem_In_{0}:", GlobalVars.CurAppFlow);
            }

            // One design event per unit used, named after the stage or the current app flow.
            for (int n = 0; n < count; n++)
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent(flowName + item.ToString());
        }

		// A 30-slot array with only this item's slot set, summed into the delta; ArrayAdd pads the
		// shorter array with zeros.
		int[] changeValue = new int[30];
		changeValue[(int)item] = count;
		m_localItemsChange = Util.ArrayAdd(m_localItemsChange, changeValue);
		DB.SetString(ITEM_LOCAL_CHANGE_KEY,  Util.ParseIntArrayToString(m_localItemsChange, '|'));


	}

	public void AddItem(PurchasedItem item, int count)
	{
		int[] changeValue = new int[30];
		changeValue[(int)item] = -count;
		m_localItemsChange = Util.ArrayAdd(m_localItemsChange, changeValue);
		DB.SetString(ITEM_LOCAL_CHANGE_KEY, Util.ParseIntArrayToString(m_localItemsChange, '|'));
		
	}
}
