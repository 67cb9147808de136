/*
 * Holds the challenge leaderboard, built either from the cloud or, offline, from a config table of
 * local users ranked against the player's own stored result. InitChallengeData and
 * InitChallengeLocalData both refill the shared rank list, set CurLoadingState and record the
 * request time against which IsCachedDataAvailable measures a 60-second cache. Only one instance
 * may exist, because the constructor registers itself as Singleton and throws for a second one.
 * Local scores combine level and score as level * 10,000,000 + score, so level outranks score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class RankManager
{
    public enum LoadingState
    {
        Idle = 0,
        Loading = 1,
        Succeed = 2,
        Failed = 3,
    }
    public static bool IsCommitingChallengeResult;
    public int CurrChallengeUserCount;
    private List<CloudChallenge> m_rankList = new List<CloudChallenge>();
    /// <summary>
    /// The player's 1-based rank: -1 while a cloud load runs, and 0 in the local path when there is
    /// no result for today.
    /// </summary>
    public int MyRank;
    private List<CloudRoom> m_roomlist = new List<CloudRoom>();
    private System.Action m_loadingRankCallBack;
    private bool m_isLoadingRank;
    private List<CloudChallenge> m_localChallengeUserData = new List<CloudChallenge>();
    /// <summary>
    /// Time of the last successful load; 0 means there has been none, or ClearCache reset it.
    /// </summary>
    private float m_lastRequestTime;
    private float m_lastUpdateTime;

    public RankManager()
    {
        if (RankManager.Singleton == null)
        {
            RankManager.Singleton = this;
            OnCreate();
        }
        else
        {
            throw new System.Exception();
        }
    }

    public static RankManager Singleton { get; private set; }

    public RankManager.LoadingState CurLoadingState { get; set; }

    public List<CloudChallenge> GetRankList()
    {
        return m_rankList;
    }

    public bool IsLoadingRank()
    {
        return m_isLoadingRank;
    }

    public void OnCreate()
    {
    }

    /// <summary>
    /// Ends a cloud challenge, uploading the current score and progress only when asked, then
    /// resets both and unloads the game's pets.
    /// </summary>
    public void QuitChallenge(bool submitData)
    {
        if (submitData)
        {
            CloudStore.Instance.UploadChallengeData(ChallengeManager.CurrChallengeScore,
                ChallengeManager.CurrChallengeProgress,
                GlobalVars.ServerTime, false);
        }

        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
        PetManager.Singleton.UnLoadPetsForGame();
    }

	public bool IsCachedDataAvailable()
	{
		// Valid only for 60 s after a successful load; loaded at 100 s, the cache holds at 150 s
		// but not at 170 s.
		if(m_lastRequestTime == 0f)
		{
			return false;
		}
		
		if(this.CurLoadingState == RankManager.LoadingState.Succeed && 
		   Timer.GetSysTimeSinceStartUp() - m_lastRequestTime < 60.0f)
		{
			return true;
		}

		return false;
	}
	public void ClearCache()
	{
		m_lastRequestTime = 0f;
	}

    /// <summary>
    /// Clears the list and loads it from the cloud. If the player's room is missing or not in state
    /// 1, it moves the player to the non-activity room with the most empty positions (more than 10)
    /// and restarts the load; with no such room the load fails. callBack runs only on success.
    /// </summary>
    public void InitChallengeData(System.Action callBack, bool needCheckRoomAvailable = false)
    {
        m_rankList.Clear();
        m_roomlist.Clear();
        MyRank = -1;
        m_isLoadingRank = true;
        CurLoadingState = RankManager.LoadingState.Loading;
        CurrChallengeUserCount = -1;
        CloudStore.Instance.GetChallengeList(delegate(int usercouct, int rank, List<CloudChallenge> ranklist,
            List<CloudRoom> roomlist)
        {
            CurrChallengeUserCount = usercouct;
            MyRank = rank;
            m_rankList = ranklist;
            m_roomlist = roomlist;
            m_isLoadingRank = false;
            m_lastUpdateTime = 0f;
            var myRoom = roomlist.FirstOrDefault(p => p.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);

            if (myRoom == null || myRoom.State != 1)
            {
                Debug.Log("Found my room closed room = " + CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
                var firstRoom = roomlist.OrderByDescending(p => p.EmptyPosition)
                    .FirstOrDefault(p => p.State != 0 && p.EmptyPosition > 10 && p.Area1 != "activity");
                if (firstRoom == null)
                {
                    OnError();
                }
                else
                {
                    CloudStore.Instance.ChangeChallengeRoom(firstRoom.RoomId, () =>
                    {
                        InitChallengeData(callBack, needCheckRoomAvailable);
                    }, OnError);
                }
            }
            else
            {
                m_lastRequestTime = Timer.GetSysTimeSinceStartUp();
                CurLoadingState = RankManager.LoadingState.Succeed;
                callBack();
                // Requested after callBack, and its result is not read here.
                CloudStore.Instance.GetChallengeLevelScoreRankList(1, 0, true);
            }
        }, OnError);
    }

    /// <summary>
    /// Marks the load failed without calling the caller's callback.
    /// </summary>
    private void OnError()
    {
        m_isLoadingRank = false;
        CurLoadingState = RankManager.LoadingState.Failed;
    }

    /// <summary>
    /// Copies the current user's head and display name into their row of the rank list, so profile
    /// edits show without a reload.
    /// </summary>
    public void Update()
    {
        if(Timer.GetSysTimeSinceStartUp() - m_lastUpdateTime > 1.0f)
		{
			if(this.m_rankList != null && this.m_rankList.Count > 0)
			{
				//Update my info
				CloudChallenge challengeUser = m_rankList.FirstOrDefault(p=>p.UserId == CloudLoginManager.Instance.CurrentUser.UserId);
				if(challengeUser != null)
				{
					challengeUser.HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl;
					challengeUser.ChallengeName = CloudLoginManager.Instance.CurrentUser.DisplayName;
					
				}
			}
		}
    }

    /// <summary>
    /// Builds the local list. It is the top 20 when the player ranks 20 or better or has no result;
    /// otherwise it is the top 10, the five users just above the player, the player, and four users
    /// from the player's rank down. For MyRank 50 that is indices 0-9, 44-48, the player, then
    /// 49-52.
    /// </summary>
    public void InitChallengeLocalData(System.Action callBack)
    {
        if (m_localChallengeUserData.Count == 0)
        {
            LoadLocalChallengeUserData();
        }

        int myChallengeScore;
        int myChallengeLevel;
        CalMyRank(out myChallengeScore, out myChallengeLevel);

        m_rankList.Clear();
        // MyRank is 0 when no score is stored for today (CalMyRank sets it so), so only the top
        // list is shown.
        if (MyRank <= 20 || MyRank == 0)
        {
            for (int i = 0; i < 20 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }
        }
        else
        {
            for (int i = 0; i < 10 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }

            int start = MyRank - 6;
            if (start <= 10)
            {
                start = 20;
            }

            for (int i = start; i < MyRank - 1 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }

            if (MyRank != 0)
            {
                CloudChallenge me = new CloudChallenge();
                me.ChallengeName = LocalUser.Current.DisplayName;
                me.ChallengeLevel = myChallengeLevel;
                // Uses the same combined score as the config rows; level 3 with score 45,000 gives
                // 30,045,000.
                me.ChallengeScore = myChallengeScore + myChallengeLevel * 10000000;
                me.HeadUrl = LocalUser.Current.LocalHead;
                m_rankList.Add(me);
                for (int i = MyRank - 1; i < MyRank + 3 && i < m_localChallengeUserData.Count; i++)
                {
                    m_rankList.Add(m_localChallengeUserData[i]);
                }
            }
        }

        m_lastRequestTime = Timer.GetSysTimeSinceStartUp();
        CurLoadingState = RankManager.LoadingState.Succeed;
        callBack();
    }

    /// <summary>
    /// Config columns are name, score, level and head. Rows are sorted by combined score, highest
    /// first, which CalMyRank's scan needs, and the caller loads the table only while the list is
    /// empty.
    /// </summary>
    private void LoadLocalChallengeUserData()
    {
        CapsConfig.LoadConfigFile("LocalChallengeUser", delegate(string[] values)
        {
            CloudChallenge challengeUser = new CloudChallenge();
            challengeUser.ChallengeName = values[0];
            challengeUser.ChallengeLevel = TypeExtend.ToInt(values[2]);
            challengeUser.ChallengeScore = TypeExtend.ToInt(values[1]) + challengeUser.ChallengeLevel * 10000000;
            challengeUser.HeadUrl = values[3];
            m_localChallengeUserData.Add(challengeUser);
        });
        CurrChallengeUserCount = m_localChallengeUserData.Count;
        m_localChallengeUserData = m_localChallengeUserData.OrderByDescending(p => p.ChallengeScore).ToList();
    }

    /// <summary>
    /// Reads the stored result and resets to zero any result stored on another server day. The rank
    /// is one plus the number of users strictly above the player, so a tie places the player above
    /// the tied user: a total below rows 1 and 2 but equal to row 3 gives rank 3.
    /// </summary>
    private void CalMyRank(out int myChallengeScore, out int myChallengeLevel)
    {
        myChallengeScore = DB.GetInt("LocalChallengeDataMyScore");
        myChallengeLevel = DB.GetInt("LocalChallengeDataMyLevel");
        // With no result for today MyRank is 0, whatever an earlier load had set.
        MyRank = 0;
        if (myChallengeScore == 0 && myChallengeLevel == 0)
        {
            return;
        }


        string date = DB.GetString("LocalChallengeDataDate");
        DateTime now = GlobalVars.ServerTime;
        // Compares with the string QuitLocalChallenge stored, which was made the same way from the
        // server time.
        if (!now.ToShortDateString().Equals(date))
        {
            myChallengeScore = 0;
            myChallengeLevel = 0;
            DB.SetInt("LocalChallengeDataMyScore", 0);
            DB.SetInt("LocalChallengeDataMyLevel", 0);
            return;
        }

        int totalScore = myChallengeLevel * 10000000 + myChallengeScore;
        
        int index = 0;
        while (index < m_localChallengeUserData.Count)
        {
            if (totalScore >= m_localChallengeUserData[index].ChallengeScore)
            {
                break;
            }
            index++;
        }
        MyRank = index + 1;
    }

    /// <summary>
    /// Stores this run's result with today's date, replacing any earlier result of the day even if
    /// that was higher, then resets the run and unloads pets.
    /// </summary>
    public void QuitLocalChallenge()
    {
        DB.SetInt("LocalChallengeDataMyScore", ChallengeManager.CurrChallengeScore);
        DB.SetInt("LocalChallengeDataMyLevel", ChallengeManager.CurrChallengeProgress);
        DB.SetString("LocalChallengeDataDate", GlobalVars.ServerTime.ToShortDateString());
        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
        PetManager.Singleton.UnLoadPetsForGame();
    }
}
