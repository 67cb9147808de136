using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The game's cloud user: the CloudUser fields the game reads by name (stage reached, stars, pets,
/// challenge and friend data), its friends, and its public record. Its access token is the one every
/// cloud request of the game carries (CloudInitializing.Token).
/// </summary>
public class CloudGameUser : CloudUser
{
	private List<CloudFriendData> m_friends = new List<CloudFriendData>();

	public CloudGameUser()
	{
		PublicData = new PublicRecord();
	}

	/// <summary>
	/// The user's record that other players can read and add to (see CloudStore.RefreshPublicData).
	/// </summary>
	public PublicRecord PublicData { get; private set; }

	public List<CloudFriendData> Friends
	{
		get { return m_friends; }
	}

	public DateTime LoginTime { get; set; }

	public long NumberId
	{
		get { return Get<long>("internalUserID"); }
	}

	public KiiUserType UserType
	{
		get { return (KiiUserType)Get<int>("UserType"); }
		set { this["UserType"] = (int)value; }
	}

	public string HeadUrl
	{
		get { return Get<string>("HeadUrl"); }
		set { this["HeadUrl"] = value; }
	}

	public int AvailabeStage
	{
		get { return Get<int>("AvailabeStage"); }
	}

	/// <summary>
	/// Stars by stage, kept as "3,2,0,...".
	/// </summary>
	public int[] Stars
	{
		get
		{
			string text = Get<string>("Stars");
			return string.IsNullOrEmpty(text) ? new int[0] : Util.ParseStringToIntArray(text, new string[] { ",", "|" });
		}
	}

	public string Pets
	{
		get { return Get<string>("Pets"); }
		set { this["Pets"] = value; }
	}

	public string PetInChallenge
	{
		get { return Get<string>("PetInChallenge"); }
		set { this["PetInChallenge"] = value; }
	}

	public int ChallengeReputation
	{
		get { return Get<int>("ChallengeReputation"); }
	}

	/// <summary>
	/// The day of the last challenge, "yyyy_MM_dd".
	/// </summary>
	public string ChallengeDay
	{
		get { return Get<string>("ChallengeDay"); }
	}

	public string ChallengeRoomId
	{
		get { return Get<string>("ChallengeRoomId"); }
	}

	public int FriendHeart
	{
		get { return Get<int>("FriendHeart"); }
		set { this["FriendHeart"] = value; }
	}

	public int SendFriendHeart
	{
		get { return Get<int>("SendFriendHeart"); }
		set { this["SendFriendHeart"] = value; }
	}

	public int Sentiment
	{
		get { return Get<int>("Sentiment"); }
		set { this["Sentiment"] = value; }
	}

	public int CheatUser
	{
		get { return Get<int>("CheatUser"); }
	}

	public void Login(Action<CloudGameUser, CloudRequestState> callback)
	{
		base.Login((user, state) => callback(user as CloudGameUser, state));
	}

	public void LoginWithToken(string token, Action<CloudGameUser, CloudRequestState> callback)
	{
		base.LoginWithToken(token, (user, state) => callback(user as CloudGameUser, state));
	}

	/// <summary>
	/// Uploads the user's fields; ends the upload that CloudLoginManager.UploadUserData started.
	/// </summary>
	public void Save(Action onSuccess, Action onError)
	{
		Update((user, state) =>
		{
			if (CloudLoginManager.Instance != null)
			{
				CloudLoginManager.Instance.IsUploadingUserData = false;
			}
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
	/// Deletes the user and everything kept on it from the server.
	/// </summary>
	public void Clear(Action onSuccess, Action onError)
	{
		Delete(state =>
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

	protected override void SetToken(string token)
	{
		base.SetToken(token);
		if (CloudInitializing.Instance != null)
		{
			CloudInitializing.Instance.Token = token;
		}
	}

	protected override void OnDataLoaded()
	{
		m_friends = Get<List<CloudFriendData>>("Friends") ?? new List<CloudFriendData>();
	}

	protected override JObject FieldsToSend()
	{
		if (m_friends.Count > 0 || Has("Friends"))
		{
			this["Friends"] = m_friends;
		}
		return base.FieldsToSend();
	}

	/// <summary>
	/// What other players gave the user, read from its public record.
	/// </summary>
	public class PublicRecord
	{
		public int Sentiment { get; set; }
	}
}
