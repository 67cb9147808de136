/*
 * Holds the player's locally stored profile in one shared LocalUser.Current instance. Most fields
 * carry a CloudSyncFlag that gives them a cloud key and an upload/download mode. Difficulty and
 * pay scoring each work as a pair: ChangeHardScore and ChangePayScore add config-driven deltas,
 * count how often each reason fired and persist both through DB, while GetHardLevel and
 * GetPayLevel map the current score to a tier using CapsConfig thresholds. Day fields use a yymmdd
 * integer that GetVipDays decodes and CanGetDailyReward compares against yesterday. Display-name
 * helpers, a once-per-day flag check and statistics loading complete it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameAnalyticsSDK.Wrapper;

// --------------------------------------------------------------------------------
// 玩家的本地存储个人数据. 会从server端复制过来.
public class LocalUser
{
	[CloudSyncFlag (CloudKey = "Pets", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
	public string Pets;

	[CloudSyncFlag (CloudKey = "AvailabeStage")]
	public int StageAvailableCount = 1; // 可用的最多序号+1, 表示游戏总共有几个stage. 必须>=FinishedStageCount,否则关卡结束判断条件不对
	/// <summary>
	/// Starting difficulty score; ChangeHardScore keeps it within 0 to 100 after any nonzero
	/// change.
	/// </summary>
	public float HardScore = 15f;
	/// <summary>
	/// Starting pay score; ChangePayScore only floors it at 0, so it has no upper bound.
	/// </summary>
	public float PayScore = 15f;
	/// <summary>
	/// Shared instance that GetHardLevel, GetPayLevel and InitStatisticsData read from, even when
	/// they are called on another instance.
	/// </summary>
	public static LocalUser Current = new LocalUser ();

	[CloudSyncFlag (CloudKey = "HasBoughtCoinItems")]
	public int[] HasBoughtCoinItems;

	public StatisticsData GameStatistics;

	/// <summary>
	/// Per-reason hit counts indexed by the HardScores or PayScores enum value; a nonzero count
	/// makes the next change use valWhenRepeat instead of val. Each array must be long enough for
	/// every reason passed in, or the change throws and is only logged.
	/// </summary>
	public int[] HardScoresCountArray;
	public int[] PayScoresCountArray;

	[CloudSyncFlag (CloudKey = "FinishedStageCount")]
	public int FinishedStageCount; // 总共完成了几关

	[CloudSyncFlag (CloudKey = "HasBuyGiftBags")]
	public int[] HasBuyGiftBags; // 已经购买的礼包

	[CloudSyncFlag (CloudKey = "ChallengeReputation")]
	public int Reputation; // 挑战赛声望

	[CloudSyncFlag (CloudKey = "ChallengeTakePetCount")]
	public int ChallengeTakePetCount = 1; // 可以携带宠物的数量

	[CloudSyncFlag (CloudKey = "ChallengeFriendPoint", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
	public int PetPoint;

	[CloudSyncFlag (CloudKey = "PetInChallenge", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
	public string PetsInChallenge; // 在挑战赛中装备的宠物

	/// <summary>
	/// Encoded as yymmdd with the year counted from 2000; 0 means no VIP start, as GetVipDays
	/// treats it.
	/// </summary>
	[CloudSyncFlag (CloudKey = "VipStartDay")]
	public int VipStartDay; // 标记vip开始日期
	[CloudSyncFlag (CloudKey = "VipRewardedDay")]
	public int VipRewardedDay; // 标记Vip奖励: 00000000年月日数字. 表示此天收集的奖励已经领取
	[CloudSyncFlag (CloudKey = "VipGetRewardDay")]
	public int VipGetRewardDay = -1; // 标记某一天这个StageLayout生成了之后领取的VIP奖励. -1表示没有领取

	[CloudSyncFlag (CloudKey = "DailyRewardedDay")]
	public int DailyRewardedDay; // 标记每日奖励: 用来防止作弊
	/// <summary>
	/// Compared in CanGetDailyReward with yesterday in yymmdd form; the initial -1 is lower than
	/// any such date, so a fresh user takes the gap branch.
	/// </summary>
	[CloudSyncFlag (CloudKey = "DailyGetRewardDay")]
	public int DailyGetRewardDay = -1; // 标记每日奖励: 用来防止作弊

	[CloudSyncFlag (CloudKey = "RemoveAD")]
	public int RemoveADS;
	public int Coins;

	[CloudSyncFlag (CloudKey = "Items", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
	public string FreeItems;

	/// <summary>
	/// The default text contains "User", so IsDefaultName reports it as a default name.
	/// </summary>
	[CloudSyncFlag (CloudKey = "displayName", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string DisplayName = "Anonymous User";

	[CloudSyncFlag (CloudKey = "HasPassedChallenge")]
	public int[] HasPassedChallenge;

	/// <summary>
	/// The fields from here to TotalStep carry no CloudSyncFlag.
	/// </summary>
	public int StageFTUEFinished;
	public int LastLoginDay;
	public int LoginCountToday;
	public int LastLoginToServerDay;
	public int LoginToServerCountToday;
	public int CurStageNum;
	public int LastClickChallengeStartDay;
	public int TotalStep;
	// ----------------------------------------------------------
	// 城堡主题任务
	[CloudSyncFlag (CloudKey = "CastleMissionProgress")]
	public int CastleMissionProgress = 1;


	[CloudSyncFlag (CloudKey = "CastleMissionFinished_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string CastleMissionFinished_Server; // 城堡完成任务的记录

	[CloudSyncFlag (CloudKey = "CastleMissionUnlockingData", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string CastleMissionUnlockingData; // 城堡完成解锁数据

	[CloudSyncFlag (CloudKey = "CastleMissionStep_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string CastleMissionStep_Server; // 某个任务当前到了第几步

	// 回忆录相关的任务
	[CloudSyncFlag (CloudKey = "MemoryMissionFinished", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string MemoryMissionFinished; // 回忆录


	[CloudSyncFlag (CloudKey = "CollectionCollected_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string CollectionCollected_Server; // 收集魔法物品的记录

	[CloudSyncFlag (CloudKey = "JungleClear_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string JungleClear_Server; // jungle里道路清理记录

	[CloudSyncFlag (CloudKey = "JungleShow_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string JungleShow_Server; // jungle里concept展示了几次记录

	[CloudSyncFlag (CloudKey = "SelectMission_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string SelectMission_Server; // 五选一任务记录, 记录是第几个(000,001,010,100)表示第几个做过了

	[CloudSyncFlag (CloudKey = "BuildingGroupSelect_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string BuildingGroupSelect_Server; // 哪些建筑组(同一个位置)选择了哪一个建筑模式

	[CloudSyncFlag (CloudKey = "BuildingGroupUnlock_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string BuildingGroupUnlock_Server; // 建筑组解锁了哪些

	[CloudSyncFlag (CloudKey = "BuildingUnlock_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string BuildingUnlock_Server; // 建筑解锁了几个

	[CloudSyncFlag (CloudKey = "BuildingUnlockingBuildingGroup_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string BuildingUnlockingBuildingGroup_Server; // 建筑解锁正在解锁的建筑组以及建筑数量

	[CloudSyncFlag (CloudKey = "BuildingAttachUnlock_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string BuildingAttachUnlock_Server; // 破苔藓的配置,xxxupdateTimeprocess

	[CloudSyncFlag (CloudKey = "CatName", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string CatName; // 猫的名字

	[CloudSyncFlag (CloudKey = "Star_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public int Star_Server;

	[CloudSyncFlag (CloudKey = "Coins_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public int Coins_Server;

	[CloudSyncFlag (CloudKey = "Items_Server", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
	public string Items_Server;

	[CloudSyncFlag (CloudKey = "HeadUrl", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
	public string LocalHead = "1";


	public LocalUser ()
	{
	}

	public void ChangeHardScore (HardScores reason)
	{
		// Once more than 12 stages are available, reasons from WrongCollectColor to PassLevelDown
		// (by enum value) no longer change the score.
		if (StageAvailableCount > 12 && reason >= HardScores.WrongCollectColor && reason <= HardScores.PassLevelDown) {
			return;
		}
		try {
			float val = 0;
			// The first occurrence of a reason uses val; every later one uses valWhenRepeat.
			if (HardScoresCountArray [(int)reason] != 0) {
				val = CapsConfig.Instance.HardScoresMap [reason].valWhenRepeat;
			} else {
				val = CapsConfig.Instance.HardScoresMap [reason].val;
			}
			this.HardScore += val;
			// The count is incremented and saved even when val is 0.
			this.HardScoresCountArray [(int)reason]++;
			DB.SetIntArray ("HardScoresCountArray", this.HardScoresCountArray);
			if (val != 0) {
				if (GameEnviroment.Instance.EnableGA) {
					GA_Wrapper.AddDesignEvent ("HardScore:" + reason.ToString (), val);
				}
				// Clamping and saving the score happen only for nonzero deltas, so a zero delta
				// leaves the stored score untouched.
				if (this.HardScore > 100) {
					this.HardScore = 100;
				}
				if (this.HardScore < 0) {
					this.HardScore = 0;
				}
				DB.SetFloat ("HardScore", this.HardScore);
			}
		} catch (Exception e) {
			// Any failure, such as a missing map entry or a null or short count array, is logged
			// with the reason; changes made before the failure stay in place.
			Debug.LogError ("hard score reason = " + reason + "  " + e);
		}
	}

	/// <summary>
	/// Reads LocalUser.Current rather than this. Beyond 100 available stages the level is always
	/// Normal. Otherwise the checks run in order, so Easy wins over Master: with an Easy threshold
	/// of 10 and a Hard threshold of 20, a score of 8 is Easy, 25 is Hard and 30 or more is Master.
	/// </summary>
	public HardLevel GetHardLevel ()
	{
		if (LocalUser.Current.StageAvailableCount > 100) {
			return HardLevel.Normal;
		}

		if (LocalUser.Current.HardScore < CapsConfig.Instance.HardScoresMap [HardScores.EasyScore].val) {
			return HardLevel.Easy;
		} else if (LocalUser.Current.HardScore >= 30) {
			return HardLevel.Master;
		} else if (LocalUser.Current.HardScore >= CapsConfig.Instance.HardScoresMap [HardScores.HardScore].val) {
			return HardLevel.Hard;
		} else {
			return HardLevel.Normal;
		}
	}

	/// <summary>
	/// Returns the first tier whose threshold the score is below, so the thresholds are expected to
	/// ascend from MiserScore to PayTrendScore; at or above PayTrendScore the player is a Payer.
	/// With thresholds 10, 20 and 30, the default score of 15 gives Normal.
	/// </summary>
	public PayLevel GetPayLevel ()
	{
		if (LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap [PayScores.MiserScore].val) {
			return PayLevel.Miser;
		} else if (LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap [PayScores.NormalScore].val) {
			return PayLevel.Normal;
		} else if (LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap [PayScores.PayTrendScore].val) {
			return PayLevel.PayTrender;
		} else {
			return PayLevel.Payer;
		}
	}

	/// <summary>
	/// A nonzero payScore replaces the configured delta with an exact amount; 0 falls back to val
	/// or valWhenRepeat, as in ChangeHardScore. The reason's count rises either way.
	/// </summary>
	public void ChangePayScore (PayScores reason, int payScore = 0)
	{
		try {
			float val = 0;
			if (payScore == 0) {
				if (PayScoresCountArray [(int)reason] != 0) {
					val = CapsConfig.Instance.PayScoresMap [reason].valWhenRepeat;
				} else {
					val = CapsConfig.Instance.PayScoresMap [reason].val;
				}
			} else {
				val = payScore;
			}
			this.PayScore += val;
			this.PayScoresCountArray [(int)reason]++;
			DB.SetIntArray ("PayScoresCountArray", this.PayScoresCountArray);
			if (val != 0) {
				if (GameEnviroment.Instance.EnableGA) {
					GA_Wrapper.AddDesignEvent ("PayScore:" + reason.ToString (), val);
				}
				// Only a lower bound applies here, unlike the 0 to 100 range of HardScore.
				if (this.PayScore < 0) {
					this.PayScore = 0;
				}
				DB.SetFloat ("PayScore", this.PayScore);
			}
		} catch (Exception e) {
			Debug.LogError (e);
		}
	}

	/// <summary>
	/// Splits VipStartDay as yymmdd into year 2000+yy, month and day, then counts whole days up to
	/// GlobalVars.ServerTime. Returns -1 when no start is stored and -2 once more than 30 days have
	/// passed. Otherwise it returns the elapsed days: 0 on the start day and 30 on the last day
	/// still counted.
	/// </summary>
	public int GetVipDays ()
	{
		if (VipStartDay == 0) {
			return -1;
		}
		int year = VipStartDay / 10000;
		int month = VipStartDay % 10000 / 100;
		int day = VipStartDay % 100;
		DateTime dt = new DateTime (2000 + year, month, day);
		TimeSpan offset = GlobalVars.ServerTime - dt;

		if (offset.Days > 30) {
			return -2;
		}
		return offset.Days;
	}

	/// <summary>
	/// Any name containing "User" counts as default: null, the "Anonymous User" initial value and
	/// the "User" plus id names built by GetDisplayName.
	/// </summary>
	public bool IsDefaultName ()
	{
		if (DisplayName == null) {
			return true;
		}
		return DisplayName.Contains ("User");
	}

	/// <summary>
	/// The short-id substitution is checked before the empty fallback. A null or empty name
	/// therefore becomes "User0" on one call and only turns into "User" plus the stored short id on
	/// the next call. The result is written back to DisplayName.
	/// </summary>
	public string GetDisplayName ()
	{
		if (DisplayName == "User0" && DB.HasKey ("UserShortId")) {
			DisplayName = "User" + DB.GetString ("UserShortId");
		}
		if (string.IsNullOrEmpty (DisplayName)) {
			DisplayName = "User0";
		}
		return DisplayName;
	}

	// 一天执行一次falg
	public bool CheckEveryDayFlag (string flag)
	{
		// Returns true only the first time a flag is asked for while LastLoginDay equals today's
		// server day-of-year, and records it in the persisted "EveryDayFlag" list. On any other
		// day it returns false and records nothing. This method only adds entries.
		List<string> names = DB.GetStringArray ("EveryDayFlag").ToList ();
		if (LastLoginDay == GlobalVars.ServerTime.DayOfYear) {
			if (names.Contains (flag)) {
				return false;
			}
			names.Add (flag);
			DB.SetStringArray ("EveryDayFlag", names.ToArray ());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Compares yesterday as yymmdd with DailyGetRewardDay. A claim yesterday continues the streak
	/// at DailyRewardedDay + 1. An older claim, or -1, jumps to the next multiple of 7 above
	/// DailyRewardedDay: 3 becomes 7, 7 becomes 14. A claim today or later gives no reward, and the
	/// index stays DailyRewardedDay.
	/// </summary>
	public bool CanGetDailyReward (out int rewardIndex)
	{
		bool result = false;
		rewardIndex = 1;
		try {
			DateTime yesterday = Util.Now ().AddDays (-1);
			// Within one century, yymmdd integers sort in the same order as the dates, which the >
			// comparison below relies on.
			int day = yesterday.Year % 100 * 10000 + yesterday.Month * 100 + yesterday.Day;
			Debug.Log ("MyLog: LocalUser_CanGetDailyReward DailyGetRewardDay " + DailyGetRewardDay + " rewardIndex " + rewardIndex);
			if (DailyGetRewardDay == day) {
				rewardIndex = DailyRewardedDay + 1;
				result = true;
			} else if (day > DailyGetRewardDay) {
				rewardIndex = (DailyRewardedDay) + (7 - DailyRewardedDay % 7);
				result = true;
			} else {
				rewardIndex = DailyRewardedDay;
				result = false;
			}
		} catch (System.Exception) {

		}
		// If an exception was thrown, result stays false and rewardIndex stays 1.
		return result;
	}

	/// <summary>
	/// Deserializes the saved statistics JSON, or starts a fresh StatisticsData when the string is
	/// null or empty. A zero FinishedStage is then filled from Current.FinishedStageCount. The
	/// Timer calls only measure how long this takes.
	/// </summary>
	public void InitStatisticsData (string statistics)
	{
		Timer.StartTicker (TimerString.Test);
		if (!string.IsNullOrEmpty (statistics)) {
			GameStatistics = JsonConvert.DeserializeObject<StatisticsData> (statistics);
			if (GameStatistics.FinishedStage == 0) {
				GameStatistics.FinishedStage = LocalUser.Current.FinishedStageCount;
			}
		} else {
			GameStatistics = new StatisticsData ();
			GameStatistics.FinishedStage = LocalUser.Current.FinishedStageCount;
		}
		Timer.LogTick (TimerString.Test, "DeserializeObject GameStatistics");
	}
}
