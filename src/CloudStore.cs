using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's data kept in cloud buckets beside the user: the downloaded config ("GameConfig"), each
/// user's public record ("PublicData": name, head, stage reached, and the sentiment other players
/// gave), the challenge rooms ("ChallengeRoom") and the day's challenge results ("Challenge" + the
/// server day, e.g. "Challenge20240305").
/// </summary>
public class CloudStore
{
	public static CloudStore Instance { get; private set; }

	/// <summary>
	/// Set once the store is made; the start waits for it.
	/// </summary>
	public static bool isInitFinished;

	public CloudConfig ServerConfig { get; set; }

	/// <summary>
	/// The last list read by GetChallengeLevelScoreRankList.
	/// </summary>
	public List<CloudChallenge> LevelScoreRankList { get; private set; }

	public CloudStore()
	{
		Instance = this;
		ServerConfig = new CloudConfig();
		LevelScoreRankList = new List<CloudChallenge>();
		isInitFinished = true;
	}

	public CloudGameUser CurrentUser
	{
		get { return CloudLoginManager.Instance.CurrentUser; }
	}

	/// <summary>
	/// Called each frame. The requests answer through their own callbacks (run by BestHTTP on the
	/// main thread), so there is nothing to step here.
	/// </summary>
	public void Update()
	{
	}

	/// <summary>
	/// Reads the newest config on the server and keeps it in DB when it is newer than the one kept
	/// (it is loaded at the next start, see CloudLoginManager.LoadDownloadConfig).
	/// </summary>
	public void GetGameInformation()
	{
		if (CloudInitializing.Instance == null)
		{
			return;
		}
		CloudBucket bucket = new CloudBucket("GameConfig", BucketScope.Application);
		CloudQuery query = new CloudQuery();
		query.OrderBy = "Version";
		query.Descending = true;
		query.Limit = 1;
		bucket.Query(query, (List<CloudObject> list, CloudRequestState state) =>
		{
			if (!state.ResponseSuccess || list == null || list.Count == 0)
			{
				return;
			}
			int version = list[0].Get<int>("Version");
			string content = list[0].Get<string>("Content");
			if (version > DB.GetInt("DownloadedConfigVersion") && !string.IsNullOrEmpty(content))
			{
				DB.SetString("DownloadedConfigContent", content);
				DB.SetInt("DownloadedConfigVersion", version);
				Debug.Log("[Cloud] got config version " + version);
			}
		});
	}

	/// <summary>
	/// Reads the user's public record (what others gave it) and writes the user's public fields
	/// back to it, making it on the first call.
	/// </summary>
	public void RefreshPublicData(CloudGameUser user, Action onSuccess = null, Action onError = null)
	{
		CloudBucket bucket = new CloudBucket("PublicData", BucketScope.Application);
		bucket.Query(new CloudQuery(CloudClause.Equals("UserId", user.UserId)), (List<CloudObject> list, CloudRequestState state) =>
		{
			if (!state.ResponseSuccess || list == null)
			{
				if (onError != null) onError();
				return;
			}
			CloudObject record = list.Count > 0 ? list[0] : bucket.CreateNewObj();
			user.PublicData.Sentiment = record.Get<int>("Sentiment");
			record["UserId"] = user.UserId;
			record["DisplayName"] = user.DisplayName;
			record["HeadUrl"] = user.HeadUrl;
			record["AvailabeStage"] = user.AvailabeStage;
			record["Sentiment"] = user.PublicData.Sentiment;
			record.Save();
			if (onSuccess != null) onSuccess();
		});
	}

	/// <summary>
	/// Whether the user may be shown to others (not marked as a cheater).
	/// </summary>
	public bool CheckUserQuality()
	{
		return CurrentUser != null && CurrentUser.CheatUser <= 0;
	}

	/// <summary>
	/// Refreshes the friends' names, heads and stages from their public records.
	/// </summary>
	public void SyncFriendsDatas()
	{
		List<CloudFriendData> friends = CurrentUser.Friends;
		List<string> ids = friends.Where(p => !string.IsNullOrEmpty(p.UserId)).Select(p => p.UserId).ToList();
		if (ids.Count == 0)
		{
			return;
		}
		CloudBucket bucket = new CloudBucket("PublicData", BucketScope.Application);
		bucket.Query(new CloudQuery(CloudClause.In("UserId", ids)), (List<CloudObject> list, CloudRequestState state) =>
		{
			if (!state.ResponseSuccess || list == null)
			{
				return;
			}
			foreach (CloudObject record in list)
			{
				string id = record.Get<string>("UserId");
				foreach (CloudFriendData friend in friends.Where(p => p.UserId == id))
				{
					friend.DisplayName = record.Get<string>("DisplayName");
					friend.HeadUrl = record.Get<string>("HeadUrl");
					friend.AvailabeStage = record.Get<int>("AvailabeStage");
				}
			}
		});
	}

	/// <summary>
	/// Keeps the user's best result of the day in the day's challenge bucket (score packed as
	/// level * 10,000,000 + score) and the day on the user; clearRankCache makes the ranking reload.
	/// </summary>
	public void UploadChallengeData(int score, int level, DateTime time, bool clearRankCache)
	{
		CloudGameUser user = CurrentUser;
		int packed = level * 10000000 + score;
		user["ChallengeDay"] = time.ToString("yyyy_MM_dd");
		RankManager.IsCommitingChallengeResult = true;
		CloudBucket bucket = ChallengeBucket(time);
		bucket.Query(new CloudQuery(CloudClause.Equals("UserId", user.UserId)), (List<CloudObject> list, CloudRequestState state) =>
		{
			if (!state.ResponseSuccess || list == null)
			{
				RankManager.IsCommitingChallengeResult = false;
				return;
			}
			CloudObject result = list.Count > 0 ? list[0] : bucket.CreateNewObj();
			if (list.Count > 0 && result.Get<int>("ChallengeScore") >= packed)
			{
				RankManager.IsCommitingChallengeResult = false;
				return;
			}
			result["UserId"] = user.UserId;
			result["RoomId"] = user.ChallengeRoomId;
			result["ChallengeName"] = user.DisplayName;
			result["HeadUrl"] = user.HeadUrl;
			result["ChallengeLevel"] = level;
			result["ChallengeScore"] = packed;
			result.Save((saved, saveState) =>
			{
				RankManager.IsCommitingChallengeResult = false;
				if (clearRankCache && RankManager.Singleton != null)
				{
					RankManager.Singleton.ClearCache();
				}
			});
		});
	}

	/// <summary>
	/// Reads the rooms, then the ranking of the user's room for the server day; calls back with the
	/// number of players in it, the user's place (0 when not in it), the ranking and the rooms.
	/// </summary>
	public void GetChallengeList(Action<int, int, List<CloudChallenge>, List<CloudRoom>> callback, Action onError)
	{
		CloudGameUser user = CurrentUser;
		CloudBucket roomBucket = new CloudBucket("ChallengeRoom", BucketScope.Application);
		roomBucket.Query<CloudRoom>(new CloudQuery(), (rooms, roomObjects, roomState) =>
		{
			if (!roomState.ResponseSuccess || rooms == null)
			{
				if (onError != null) onError();
				return;
			}
			CloudQuery query = new CloudQuery(CloudClause.Equals("RoomId", user.ChallengeRoomId));
			query.OrderBy = "ChallengeScore";
			query.Descending = true;
			ChallengeBucket(user.ServerTime).Query<CloudChallenge>(query, (ranks, rankObjects, rankState) =>
			{
				if (!rankState.ResponseSuccess || ranks == null)
				{
					if (onError != null) onError();
					return;
				}
				int myRank = ranks.FindIndex(p => p.UserId == user.UserId) + 1;
				callback(ranks.Count, myRank, ranks, rooms);
			});
		});
	}

	/// <summary>
	/// Moves the user to another challenge room.
	/// </summary>
	public void ChangeChallengeRoom(string roomId, Action onSuccess, Action onError)
	{
		CurrentUser["ChallengeRoomId"] = roomId;
		CurrentUser.Update((user, state) =>
		{
			if (state.ResponseSuccess)
			{
				if (onSuccess != null) onSuccess();
			}
			else if (onError != null)
			{
				onError();
			}
		});
	}

	/// <summary>
	/// Reads the results of one challenge level from the given place on, best first, for the server
	/// day (or the day before) into LevelScoreRankList.
	/// </summary>
	public void GetChallengeLevelScoreRankList(int level, int start, bool today)
	{
		DateTime day = today ? CurrentUser.ServerTime : CurrentUser.ServerTime.AddDays(-1);
		CloudQuery query = new CloudQuery(CloudClause.Equals("ChallengeLevel", level));
		query.OrderBy = "ChallengeScore";
		query.Descending = true;
		ChallengeBucket(day).Query<CloudChallenge>(query, (ranks, objects, state) =>
		{
			if (state.ResponseSuccess && ranks != null)
			{
				LevelScoreRankList = ranks.Skip(start).ToList();
			}
		});
	}

	/// <summary>
	/// Forgets the progress that is kept on the cloud (every LocalUser field with a CloudSyncFlag, as
	/// saved in DB) and the login token.
	/// </summary>
	public void ClearLocalProgress()
	{
		foreach (FieldInfo field in typeof(LocalUser).GetFields())
		{
			if (field.GetCustomAttributes(typeof(CloudSyncFlag), false).Length > 0)
			{
				DB.DeleteKey(field.Name);
			}
		}
		DB.DeleteKey("kiitoken");
		DB.Save();
	}

	private static CloudBucket ChallengeBucket(DateTime day)
	{
		return new CloudBucket("Challenge" + day.ToString("yyyyMMdd"), BucketScope.Application);
	}
}
