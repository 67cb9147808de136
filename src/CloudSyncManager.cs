/*
 * Mirrors the LocalUser.Current fields that carry a CloudSyncFlag to and from the cloud user
 * record held by CloudLoginManager. The constructor finds those fields by reflection.
 * InitCustomerSyncMethod then registers array sizes and per-key delegates and hooks the login
 * manager's upload, download and rollback events; it must run before any sync, or int[] fields
 * throw on the size lookup and Customer keys only log errors. SyncDataToCloud merges each local
 * value into CurrentUser according to its UploadMode. CoverWithServerData goes the other way and
 * lets the server overwrite both LocalUser and DB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public partial class CloudSyncManager
{
	/// <summary>
	/// Set by the constructor, so the last instance constructed wins.
	/// </summary>
	public static CloudSyncManager Instance;

	/// <summary>
	/// The same CloudKey string indexes this map and is also passed to CurrentUser.Get, so one key
	/// names the field on both sides.
	/// </summary>
	private Dictionary<string, CloudSyncFlag> m_cloudSyncFlagMap = new Dictionary<string, CloudSyncFlag>();

	private Dictionary<string, Action> m_customerSyncToClientMap = new Dictionary<string, Action>();

	/// <summary>
	/// Read by SyncDataToCloud for Customer fields. A key with no entry there only logs an error.
	/// </summary>
	private Dictionary<string, Action> m_customerSyncToServerMap = new Dictionary<string, Action>();

	/// <summary>
	/// Element counts for int[] fields, used to parse the server's string form. Syncing an int[]
	/// field without an entry throws KeyNotFoundException.
	/// </summary>
	private Dictionary<string, int> m_arraySizeMap = new Dictionary<string, int>();

	private Action m_LoadServerDataCallback;

	/// <summary>
	/// LocalUser.Current must already exist, because Init reflects over its type.
	/// </summary>
	public CloudSyncManager()
	{
		CloudSyncManager.Instance = this;
		this.Init();
	}

	/// <summary>
	/// Call this once. A second call subscribes the handlers again, and Dictionary.Add throws
	/// ArgumentException on the duplicate keys.
	/// </summary>
	public void InitCustomerSyncMethod()
	{
		CloudLoginManager.Instance.OnUploadDataToServer += this.Instance_OnUploadDataToServer;
		CloudLoginManager.Instance.OnDownloadDataFromServer += this.Instance_OnDownloadDataToClient;
		CloudLoginManager.Instance.OnRollbackDataFromServer += this.Instance_OnRollbackDataFromServer;
		this.AddArraySize("Stars", CapsConfig.TotalStageCount);
		this.AddArraySize("Scores", CapsConfig.TotalStageCount);
		this.AddArraySize("HasBuyGiftBags", CapsConfig.GiftBags.Count);
		this.AddArraySize("HasBoughtCoinItems", 10);
		this.AddArraySize("HasPassedChallenge", 5);
		// The upload step replaces the server pet string with the result of GetBetterPetStr, which
		// is given that same server string.
		this.AddCustomerSyncMethod("Pets", delegate
		{
			PetManager.Singleton.LoadServerPets(CloudLoginManager.Instance.CurrentUser.Pets);
		}, delegate
		{
			CloudLoginManager.Instance.CurrentUser.Pets = PetManager.Singleton.GetBetterPetStr(CloudLoginManager.Instance.CurrentUser.Pets);
		});
		this.AddCustomerSyncMethod("PetInChallenge", delegate
		{
		}, CloudSyncManager.SyncPetInChallengeToCloud);
		// The upload step copies the local head URL only when the server has none and the local
		// value contains "http", so an existing server value is never overwritten.
		this.AddCustomerSyncMethod("HeadUrl", CloudSyncManager.SyncHeadUrlToClient, delegate
		{
			string localHeadUrl = DB.GetString("HeadUrl", string.Empty);
			if (string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.HeadUrl) && localHeadUrl.Contains("http"))
			{
				CloudLoginManager.Instance.CurrentUser.HeadUrl = localHeadUrl;
			}
		});
		// Registered with empty delegates, so Customer-mode sync of these keys does nothing, and
		// does not log a missing-key error.
		this.AddCustomerSyncMethod("Archivements", delegate
		{
		}, delegate
		{
		});
		this.AddCustomerSyncMethod("Sentiment", delegate
		{
		}, delegate
		{
		});
		this.AddCustomerSyncMethod("TotalStar", delegate
		{
		}, delegate
		{
		});
	}

	private void Init()
	{
		// GetFields with no flags returns only public instance fields. Only the first attribute on
		// each field is examined, so a CloudSyncFlag that is not first is ignored.
		List<FieldInfo> fields = LocalUser.Current.GetType().GetFields().ToList<FieldInfo>();
		foreach (FieldInfo field in fields)
		{
			object[] attributes = field.GetCustomAttributes(false).ToArray<object>();
			if (attributes.Length > 0)
			{
				CloudSyncFlag flag = attributes[0] as CloudSyncFlag;
				if (flag != null)
				{
					flag.Property = field;
					// A second field with the same CloudKey makes Add throw.
					this.m_cloudSyncFlagMap.Add(flag.CloudKey, flag);
				}
			}
		}
	}

	public void AddCustomerSyncMethod(string cloudkey, Action toClient, Action toCloud)
	{
		this.m_customerSyncToClientMap.Add(cloudkey, toClient);
		this.m_customerSyncToServerMap.Add(cloudkey, toCloud);
	}

	public void AddArraySize(string cloudkey, int size)
	{
		this.m_arraySizeMap.Add(cloudkey, size);
	}

	/// <summary>
	/// Each flagged field is read from LocalUser.Current, combined with the server value as its
	/// mode directs, and written into CurrentUser. Nothing is persisted here.
	/// </summary>
	public void SyncDataToCloud()
	{
		foreach (string key in this.m_cloudSyncFlagMap.Keys)
		{
			CloudSyncFlag flag = this.m_cloudSyncFlagMap[key];
			object value = flag.Property.GetValue(LocalUser.Current);
			switch (flag.UploadMode)
			{
			// The larger value wins, and a null local value leaves the server value as it is. For
			// arrays, local [3,1,0] against server [2,2,2] gives [3,2,2]. Local entries past the
			// server array but inside the registered size are copied as they are. Slots the local
			// array does not reach stay 0.
			case CloudSyncMode.UseBetter:
				if (value == null)
				{
					break;
				}
				// These type checks are separate ifs; a field of any type other than int, long,
				// float or int[] is skipped in this mode.
				if (flag.Property.FieldType == typeof(int))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToInt32(value), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
				}
				if (flag.Property.FieldType == typeof(long))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToInt64(value), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
				}
				if (flag.Property.FieldType == typeof(float))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Max(Convert.ToSingle(value), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
				}
				if (flag.Property.FieldType == typeof(int[]))
				{
					int size = this.m_arraySizeMap[key];
					int[] localValues = value as int[];
					int[] serverValues = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
					int[] merged = new int[size];
					for (int i = 0; i < localValues.Length; i++)
					{
						if (i < serverValues.Length)
						{
							merged[i] = Math.Max(localValues[i], serverValues[i]);
						}
						else if (i < merged.Length)
						{
							merged[i] = localValues[i];
						}
						else
						{
							break;
						}
					}
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = StringHelper.TransArrayIntToString(merged);
				}
				break;
			// This mirrors UseBetter but keeps the smaller value: local 5 against server 3 uploads
			// 3.
			case CloudSyncMode.UseLower:
				if (value == null)
				{
					break;
				}
				if (flag.Property.FieldType == typeof(int))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToInt32(value), CloudLoginManager.Instance.CurrentUser.Get<int>(key));
				}
				if (flag.Property.FieldType == typeof(long))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToInt64(value), CloudLoginManager.Instance.CurrentUser.Get<long>(key));
				}
				if (flag.Property.FieldType == typeof(float))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = Math.Min(Convert.ToSingle(value), CloudLoginManager.Instance.CurrentUser.Get<float>(key));
				}
				if (flag.Property.FieldType == typeof(int[]))
				{
					int size = this.m_arraySizeMap[key];
					int[] localValues = value as int[];
					int[] serverValues = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), size);
					int[] merged = new int[size];
					for (int i = 0; i < localValues.Length; i++)
					{
						if (i < serverValues.Length)
						{
							merged[i] = Math.Min(localValues[i], serverValues[i]);
						}
						else if (i < merged.Length)
						{
							merged[i] = localValues[i];
						}
						else
						{
							break;
						}
					}
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = StringHelper.TransArrayIntToString(merged);
				}
				break;
			// The local value overwrites the server value. Only int, long, float and string are
			// handled, so an int[] field in this mode is not uploaded.
			case CloudSyncMode.UseClient:
				if (value == null)
				{
					break;
				}
				if (flag.Property.FieldType == typeof(int))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (int)value;
				}
				if (flag.Property.FieldType == typeof(long))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (long)value;
				}
				if (flag.Property.FieldType == typeof(float))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = (float)value;
				}
				if (flag.Property.FieldType == typeof(string))
				{
					CloudLoginManager.Instance.CurrentUser[flag.CloudKey] = value.ToString();
				}
				break;
			case CloudSyncMode.Customer:
				if (this.m_customerSyncToServerMap.ContainsKey(flag.CloudKey))
				{
					this.m_customerSyncToServerMap[flag.CloudKey]();
				}
				else
				{
					Debug.LogError("[Sync]Key = " + flag.CloudKey + " not found!");
				}
				break;
			}
		}
	}

	/// <summary>
	/// The callback is stored for the coroutine, so a second call before the first finishes
	/// replaces it. The coroutine runs on BaseApplication.BaseSingleton.
	/// </summary>
	public void SyncDataToClient(Action callback)
	{
		this.m_LoadServerDataCallback = callback;
		BaseApplication.BaseSingleton.StartCoroutine(this._SyncDataToClient());
	}

	/// <summary>
	/// The server wins for every flagged field, whatever its UploadMode. DB entries use the field
	/// name, not the cloud key. A field of any other type is written only to DB and is not set on
	/// LocalUser.
	/// </summary>
	public void CoverWithServerData()
	{
		foreach (string key in this.m_cloudSyncFlagMap.Keys)
		{
			CloudSyncFlag flag = this.m_cloudSyncFlagMap[key];
			if (flag.Property.FieldType == typeof(int))
			{
				int intValue = CloudLoginManager.Instance.CurrentUser.Get<int>(key);
				flag.Property.SetValue(LocalUser.Current, intValue);
				DB.SetInt(flag.Property.Name, intValue);
			}
			else if (flag.Property.FieldType == typeof(long))
			{
				long longValue = CloudLoginManager.Instance.CurrentUser.Get<long>(key);
				flag.Property.SetValue(LocalUser.Current, longValue);
				DB.SetFloat(flag.Property.Name, longValue);
			}
			else if (flag.Property.FieldType == typeof(float))
			{
				float floatValue = CloudLoginManager.Instance.CurrentUser.Get<float>(key);
				flag.Property.SetValue(LocalUser.Current, floatValue);
				DB.SetFloat(flag.Property.Name, floatValue);
			}
			else if (flag.Property.FieldType == typeof(int[]))
			{
				// Parsed to the registered size, the same size used on upload.
				int[] arrayValue = StringHelper.TransStringToIntArray(CloudLoginManager.Instance.CurrentUser.Get<string>(key), this.m_arraySizeMap[key]);
				flag.Property.SetValue(LocalUser.Current, arrayValue);
				DB.SetIntArray(flag.Property.Name, arrayValue);
			}
			else
			{
				DB.SetString(flag.Property.Name, CloudLoginManager.Instance.CurrentUser.Get<string>(key));
			}
		}
	}

	/// <summary>
	/// Clears pending core resource changes, resets the FTUE stage and the current stage to the
	/// finished count, reloads items and coins, and then replaces the pet manager with a new one.
	/// </summary>
	private void Instance_OnRollbackDataFromServer()
	{
		DB.ClearCoreResourceChange();
		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
		LocalUser.Current.CurStageNum = LocalUser.Current.FinishedStageCount;
		GameUserItemManager.Instance.ReloadItemData();
		PaymentManager.GetInstance().ReloadCoins();
		PetManager.Singleton = null;
		new PetManager();
	}

	/// <summary>
	/// Runs after server data has been downloaded into the client. It aligns FTUE progress, opens
	/// the challenge at its stage threshold, handles the ban flag, and does the
	/// first-login-of-the-day work.
	/// </summary>
	private void Instance_OnDownloadDataToClient()
	{
		LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
		if (LocalUser.Current.StageAvailableCount > 1)
		{
			GlobalVars.FinishAllStarterStep();
		}
		if (CloudLoginManager.Instance.GetNewProgress)
		{
			DB.SetInt("JumpGiftGuide", 1);
			// The FTUE is closed out only outside the normal, challenge and riddle game modes, and
			// only when an FtueManager exists.
			if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle && FtueManager.Instance != null)
			{
				if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
				{
					FtueManager.Instance.FinishedFtue();
					UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().EndFTUE();
				}
				FtueManager.Instance.SetFtueFinishedStage(FtueType.Game, LocalUser.Current.FinishedStageCount);
				FtueManager.Instance.SetFtueFinishedStage(FtueType.Map, LocalUser.Current.FinishedStageCount);
				FtueManager.Instance.ClearFtue();
			}
			UIWindow downloadWindow = UIWindowManager.Singleton.GetUIWindow<UIDownloadProgress>();
			GlobalVars.SetPopWindowInMap(downloadWindow);
		}
		if (GameEnviroment.Instance.UseChallenge && CloudLoginManager.Instance.CurrentUser.AvailabeStage >= CapsConfig.Instance.OpenChallengeStageNum)
		{
			ChallengeManager.HasOpenChallenge = 1;
			DB.SetInt("HasOpenChallenge", 1);
		}
		// A positive BanClient value shows a message box whose confirm action quits the
		// application.
		if (DB.GetInt("BanClient") > 0)
		{
			UIMessageBox.Show("版本已经过期!", true, delegate
			{
				Application.Quit();
			}, "UIMessageTitle");
		}
		// On the first server login of the day, the daily heart counters are reset, public
		// sentiment is copied, friends are synced and the data is uploaded. A count of 1 takes
		// neither branch. Counts above 1 only re-show the challenge prompt when a challenge item
		// is held.
		if (LocalUser.Current.LoginToServerCountToday == 0)
		{
			CloudLoginManager.Instance.CurrentUser.FriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.SendFriendHeart = 0;
			CloudLoginManager.Instance.CurrentUser.Sentiment = CloudLoginManager.Instance.CurrentUser.PublicData.Sentiment;
			CloudStore.Instance.SyncFriendsDatas();
			if (ChallengeManager.HasOpenChallenge == 1)
			{
				if (GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:TotalFacebookFriendCount", (float)CloudLoginManager.Instance.CurrentUser.Friends.Count((CloudFriendData p) => !string.IsNullOrEmpty(p.SocialPlateformId)));
				}
				ChallengeManager.RefreshChallengeChance();
				ChallengeManager.PopStartChallenge();
				DB.DeleteKey("SendInvites");
				DB.DeleteKey("HasInvites");
				if (GameEnviroment.Instance.EnableGA)
				{
					GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("ChallengeUI:ShowNoticeToday");
				}
				if (GameEnviroment.Instance.EnableGA && CloudLoginManager.Instance.CurrentUser.ChallengeDay != null && !string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.ChallengeDay))
				{
					// The stored day uses underscores, which become dashes before parsing. The
					// event fires only after more than 3 whole days, so exactly 3 days does not
					// trigger it.
					DateTime challengeDay = Convert.ToDateTime(CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_", "-"));
					if ((DateTime.Now - challengeDay).Days > 3)
					{
						GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Challenge:No Challenge For 3Days");
					}
				}
			}
			CloudLoginManager.Instance.UploadUserData(null, null);
		}
		else if (LocalUser.Current.LoginToServerCountToday > 1 && ChallengeManager.HasOpenChallenge == 1 && GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) > 0)
		{
			ChallengeManager.PopStartChallenge();
		}
		CloudLoginManager.Instance.RefreshFriendsNomination();
		// This only ever turns remove-ads on; a zero server value does not clear it.
		if (CloudLoginManager.Instance.CurrentUser.Get<int>("RemoveAD") > 0)
		{
			GlobalVars.Ads.HasBuyRemoveAds = true;
		}
		ServerFlag.Instance.Dump();
	}

	private void Instance_OnUploadDataToServer()
	{
		LocalUser.Current.GameStatistics.FriendCount = CloudLoginManager.Instance.CurrentUser.Friends.Count;
	}

	/// <summary>
	/// Uploads "0,0,0" when no pets were used in challenges. Otherwise it joins the pet enum
	/// integers with commas, so pets valued 2 and 5 give "2,5".
	/// </summary>
	private static void SyncPetInChallengeToCloud()
	{
		string petList = "0,0,0";
		if (PetManager.Singleton.PetsUsedInChallenge.Count > 0)
		{
			petList = string.Empty;
			foreach (PetEnum pet in PetManager.Singleton.PetsUsedInChallenge)
			{
				if (petList.Length > 0)
				{
					petList += ",";
				}
				petList += TypeExtend.ToInt(pet).ToString();
			}
		}
		CloudLoginManager.Instance.CurrentUser.PetInChallenge = petList;
	}

	private static void SyncHeadUrlToClient()
	{
		string headUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl;
		if (string.IsNullOrEmpty(headUrl))
		{
			System.Random random = new System.Random();
			// Random.Next has an exclusive upper bound, so the default head index is 1 to 6.
			CloudLoginManager.Instance.CurrentUser.HeadUrl = random.Next(1, 7).ToString();
			LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
		}
		else
		{
			if (headUrl.Contains("http"))
			{
				if (CloudLoginManager.Instance.MyHeadImg == null)
				{
					CloudLoginManager.Instance.DownLoadHead(headUrl, delegate(Texture2D head)
					{
						CloudLoginManager.Instance.MyHeadImg = head;
					});
				}
			}
			else
			{
				int headIndex = 0;
				if (int.TryParse(headUrl, out headIndex))
				{
					// LocalHead holds the normalised index only until the line below. For a server
					// value of "07", DB keeps "7" while LocalHead ends up as "07".
					LocalUser.Current.LocalHead = headIndex.ToString();
					DB.SetString("LocalHead", LocalUser.Current.LocalHead);
				}
			}
			// In every non-empty case, LocalHead ends up equal to the server's HeadUrl string,
			// including a URL.
			LocalUser.Current.LocalHead = CloudLoginManager.Instance.CurrentUser.HeadUrl;
		}
		// Whenever a social head URL is stored locally, it is saved again on each client sync.
		if (DB.HasKey("SocialHeadUrl"))
		{
			CloudLoginManager.Instance.SaveHeadImg(DB.GetString("SocialHeadUrl"), null);
		}
	}
}
