using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The daily challenge ranking from the start: online through RankManager and CloudStore against the
// cloud stand-in (CASTLE_CLOUD_URL pointed at it, as the host does), offline from the table shipped
// in Config/LocalChallengeUser. The challenge's windows (UIChallengeNotice, UIChallengeList,
// UIChallengeReward) are empty in the first commit and no code enters the challenge game, so the
// tests load the ranking as the list would, and end a challenge with its level and points as the
// game's end would. The rooms and the other players' results are the server's data.
[Collection("Engine")]
public class RankingTests : IDisposable
{
    public void Dispose()
    {
        CloudServer.Server.Stop();
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", null);
    }

    [Fact]
    public void OnceStage1IsWonTheChallengeRanksThePlayerOnlineAndOffline()
    {
        StartOnline();
        Player.WinStageOne(false);
        Assert.Empty(Player.Errors);

        // The next start: stage 2 is reached, the challenge is open.
        Player.Start(false);
        Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        Assert.Equal(1, ChallengeManager.HasOpenChallenge);
        AddRoom("r1", 1, 30, "east");
        AddResult("ann", "Ann", "r1", 2, 500);
        AddResult("bob", "Bob", "r1", 1, 9000);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { "Ann", "Bob" }, Names());
        Assert.Equal(0, RankManager.Singleton.MyRank);

        EndChallenge(2, 7000, true);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { CloudLoginManager.Instance.CurrentUser.DisplayName, "Ann", "Bob" }, Names());
        Assert.Equal(20007000, RankManager.Singleton.GetRankList()[0].ChallengeScore);
        Assert.Equal(1, RankManager.Singleton.MyRank);
        Assert.Empty(Player.Errors);

        // Offline: the shipped table's top 20, best level first, then best score.
        CloudServer.Server.Stop();
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", null);
        Player.Start(false);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
        Assert.Equal(30, RankManager.Singleton.CurrChallengeUserCount);
        Assert.Equal(new[] { "Dax", "Cleo", "Aria", "Bram", "Finn", "Elin", "Gwen", "Kira", "Hugo", "Jory",
            "Iris", "Leon", "Mira", "Quin", "Rosa", "Nico", "Piet", "Opal", "Vera", "Wren" }, Names());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheLoadJoinsTheOpenRoomWithMostPlacesAndOnlyTheDaysBestResultIsKept()
    {
        StartOnline();
        AddRoom("closed", 0, 80, "east");
        AddRoom("event", 1, 90, "activity");
        AddRoom("small", 1, 10, "east");
        // No room can be joined: the load fails and never calls back.
        Assert.Equal(RankManager.LoadingState.Failed, LoadRanking());
        Assert.True(string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.ChallengeRoomId));

        AddRoom("north", 1, 20, "north");
        AddRoom("south", 1, 40, "south");
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal("south", CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);

        EndChallenge(3, 100, true);
        EndChallenge(2, 9000, true);  // a lower level, however many points, does not replace it
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { 30000100 }, RankManager.Singleton.GetRankList().Select(p => p.ChallengeScore));
        EndChallenge(3, 500, true);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { 30000500 }, RankManager.Singleton.GetRankList().Select(p => p.ChallengeScore));

        CloudServer.Server.Stop();
        Assert.Equal(RankManager.LoadingState.Failed, LoadRanking());
        Assert.Empty(RankManager.Singleton.GetRankList());
    }

    [Fact]
    public void OfflineThePlayersResultOfTheDayIsPlacedInTheTable()
    {
        Player.Start();
        string me = LocalUser.Current.DisplayName;
        // Level 2 with 1800 points is 23rd: the top 10, the five above, the player, four below.
        EndChallenge(2, 1800, false);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
        Assert.Equal(23, RankManager.Singleton.MyRank);
        Assert.Equal(new[] { "Dax", "Cleo", "Aria", "Bram", "Finn", "Elin", "Gwen", "Kira", "Hugo", "Jory",
            "Opal", "Vera", "Wren", "Tess", "Ugo", me, "Sven", "Xavi", "Yara", "Cora" }, Names());

        // A tie places the player before the one tied with.
        EndChallenge(2, 1920, false);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
        Assert.Equal(22, RankManager.Singleton.MyRank);
        Assert.Equal(new[] { me, "Ugo" }, Names().Skip(15).Take(2));

        // A challenge left with nothing: no result today, the top 20 without the player.
        EndChallenge(0, 0, false);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
        Assert.Equal(0, RankManager.Singleton.MyRank);
        Assert.DoesNotContain(me, Names());
    }

    static void StartOnline()
    {
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
        Player.Start();
        Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
    }

    // A challenge's end, with the level reached and the points, sent to the server or kept offline.
    static void EndChallenge(int level, int score, bool online)
    {
        ChallengeManager.CurrChallengeProgress = level;
        ChallengeManager.CurrChallengeScore = score;
        if (online)
        {
            RankManager.Singleton.QuitChallenge(true);
            Player.Until(() => !RankManager.IsCommitingChallengeResult);
        }
        else
        {
            RankManager.Singleton.QuitLocalChallenge();
        }
        Assert.Equal(0, ChallengeManager.CurrChallengeScore);
    }

    static RankManager.LoadingState LoadRanking()
    {
        bool called = false;
        RankManager.Singleton.InitChallengeData(() => called = true);
        Player.Until(() => RankManager.Singleton.CurLoadingState != RankManager.LoadingState.Loading);
        Assert.Equal(RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed, called);
        return RankManager.Singleton.CurLoadingState;
    }

    static RankManager.LoadingState LoadLocalRanking()
    {
        bool called = false;
        RankManager.Singleton.InitChallengeLocalData(() => called = true);
        Assert.True(called);
        return RankManager.Singleton.CurLoadingState;
    }

    static string[] Names()
    {
        return RankManager.Singleton.GetRankList().Select(p => p.ChallengeName).ToArray();
    }

    static void AddRoom(string id, int state, int emptyPosition, string area)
    {
        CloudObject room = new CloudBucket("ChallengeRoom").CreateNewObj();
        room["RoomId"] = id;
        room["State"] = state;
        room["EmptyPosition"] = emptyPosition;
        room["Area1"] = area;
        Save(room);
    }

    static void AddResult(string userId, string name, string roomId, int level, int score)
    {
        CloudObject result = new CloudBucket("Challenge" + GlobalVars.ServerTime.ToString("yyyyMMdd")).CreateNewObj();
        result["UserId"] = userId;
        result["ChallengeName"] = name;
        result["RoomId"] = roomId;
        result["ChallengeLevel"] = level;
        result["ChallengeScore"] = level * 10000000 + score;
        Save(result);
    }

    static void Save(CloudObject obj)
    {
        bool saved = false;
        obj.Save((o, state) => saved = state.ResponseSuccess);
        Player.Until(() => saved);
        Assert.True(saved, "no answer from the cloud stand-in");
    }
}
