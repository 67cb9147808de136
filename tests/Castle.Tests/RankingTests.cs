using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The daily challenge ranking through the game's RankManager and CloudStore, after the game's own
// start has logged in to the stand-in cloud server on 127.0.0.1. The rooms and the other players'
// results are what the server was sent before (written here with the game's own bucket objects).
[Collection("Engine")]
public class RankingTests : IDisposable
{
    public RankingTests()
    {
        FrameLoop.Reset();
        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
    }

    public void Dispose()
    {
        CloudServer.Server.Stop();
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", null);
        DB.DeleteKey("kiitoken");
        FrameLoop.Reset();
        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
        RankManager.IsCommitingChallengeResult = false;
    }

    [Fact]
    public void AChallengeResultIsSubmittedAndTheRoomsRankingReadBackBestFirst()
    {
        StartOnline();
        AddRoom("r1", 1, 30, "east");
        AddResult("ann", "Ann", "r1", 2, 500);
        AddResult("bob", "Bob", "r1", 1, 9000);
        AddResult("cid", "Cid", "r2", 5, 100);

        // The player has no room yet: the load moves the player into the open one, then reads it.
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal("r1", CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
        Assert.Equal(new[] { "Ann", "Bob" }, Names());
        Assert.Equal(0, RankManager.Singleton.MyRank);

        // A played challenge: level 2 reached with 7000 points.
        ChallengeManager.CurrChallengeProgress = 2;
        ChallengeManager.CurrChallengeScore = 7000;
        RankManager.Singleton.QuitChallenge(true);
        Assert.Equal(0, ChallengeManager.CurrChallengeScore);
        Pump(() => !RankManager.IsCommitingChallengeResult);

        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        List<CloudChallenge> ranking = RankManager.Singleton.GetRankList();
        Assert.Equal(CloudLoginManager.Instance.CurrentUser.UserId, ranking[0].UserId);
        Assert.Equal(20007000, ranking[0].ChallengeScore);
        Assert.Equal(new[] { "ann", "bob" }, ranking.Skip(1).Select(p => p.UserId));
        Assert.Equal(1, RankManager.Singleton.MyRank);
        Assert.Equal(3, RankManager.Singleton.CurrChallengeUserCount);
    }

    [Fact]
    public void TheLoadMovesThePlayerToTheOpenRoomWithMostPlacesAndFailsWhenNoneOrNoServerIsThere()
    {
        StartOnline();
        AddRoom("closed", 0, 80, "east");
        AddRoom("event", 1, 90, "activity");
        AddRoom("small", 1, 10, "east");
        MoveTo("closed");

        // No room can be joined: the load fails, never calls back, and the player stays.
        Assert.Equal(RankManager.LoadingState.Failed, LoadRanking());
        Assert.Equal("closed", CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);

        AddRoom("north", 1, 20, "north");
        AddRoom("south", 1, 40, "south");
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal("south", CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);

        CloudServer.Server.Stop();
        Assert.Equal(RankManager.LoadingState.Failed, LoadRanking());
        Assert.Empty(RankManager.Singleton.GetRankList());
    }

    [Fact]
    public void OnlyThePlayersBestResultOfTheDayIsKept()
    {
        StartOnline();
        AddRoom("r1", 1, 30, "east");
        MoveTo("r1");

        Submit(3, 100);
        Submit(2, 9000);  // a lower level, however many points, does not replace it
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { 30000100 }, RankManager.Singleton.GetRankList().Select(p => p.ChallengeScore));

        Submit(3, 500);
        Assert.Equal(RankManager.LoadingState.Succeed, LoadRanking());
        Assert.Equal(new[] { 30000500 }, RankManager.Singleton.GetRankList().Select(p => p.ChallengeScore));
        Assert.Equal(3, RankManager.Singleton.GetRankList()[0].ChallengeLevel);
    }

    [Fact]
    public void OfflineTheTableIsRankedWithThePlayersResultOfTheDay()
    {
        Player.Start(false);
        RankManager ranks = RankManager.Singleton;
        try
        {
            // No result today: the table's top 20, best level first, then best score.
            Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
            Assert.Equal(30, ranks.CurrChallengeUserCount);
            Assert.Equal(new[] { "Dax", "Cleo", "Aria", "Bram", "Finn", "Elin", "Gwen", "Kira", "Hugo", "Jory",
                "Iris", "Leon", "Mira", "Quin", "Rosa", "Nico", "Piet", "Opal", "Vera", "Wren" }, Names());

            // Level 2 with 1800 points is 23rd: the top 10, the five above, the player, four below.
            ChallengeManager.CurrChallengeProgress = 2;
            ChallengeManager.CurrChallengeScore = 1800;
            ranks.QuitLocalChallenge();
            Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
            Assert.Equal(23, ranks.MyRank);
            Assert.Equal(new[] { "Dax", "Cleo", "Aria", "Bram", "Finn", "Elin", "Gwen", "Kira", "Hugo", "Jory",
                "Opal", "Vera", "Wren", "Tess", "Ugo", LocalUser.Current.DisplayName, "Sven", "Xavi", "Yara", "Cora" }, Names());
            Assert.Equal(20001800, ranks.GetRankList()[15].ChallengeScore);

            // A tie places the player before the one tied with.
            ChallengeManager.CurrChallengeProgress = 2;
            ChallengeManager.CurrChallengeScore = 1920;
            ranks.QuitLocalChallenge();
            Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
            Assert.Equal(22, ranks.MyRank);
            Assert.Equal(new[] { LocalUser.Current.DisplayName, "Ugo" }, Names().Skip(15).Take(2));

            // The next day yesterday's result is gone: the top 20 again, without the player.
            DB.SetString("LocalChallengeDataDate", GlobalVars.ServerTime.AddDays(-1).ToShortDateString());
            Assert.Equal(RankManager.LoadingState.Succeed, LoadLocalRanking());
            Assert.Equal(0, DB.GetInt("LocalChallengeDataMyScore"));
            Assert.Equal(0, ranks.MyRank);
            Assert.Equal("Wren", Names()[19]);
            Assert.DoesNotContain(LocalUser.Current.DisplayName, Names());
        }
        finally
        {
            DB.DeleteKey("LocalChallengeDataMyScore");
            DB.DeleteKey("LocalChallengeDataMyLevel");
            DB.DeleteKey("LocalChallengeDataDate");
        }
    }

    // ---- the start, the server's data, the frames ----

    static void StartOnline()
    {
        DB.DeleteKey("kiitoken");
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
        Player.Start(false);
        Pump(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
    }

    static RankManager.LoadingState LoadRanking()
    {
        bool called = false;
        RankManager.Singleton.InitChallengeData(() => called = true);
        Pump(() => RankManager.Singleton.CurLoadingState != RankManager.LoadingState.Loading);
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

    static void MoveTo(string roomId)
    {
        bool moved = false;
        CloudStore.Instance.ChangeChallengeRoom(roomId, () => moved = true, null);
        Pump(() => moved);
    }

    static void Submit(int level, int score)
    {
        ChallengeManager.CurrChallengeProgress = level;
        ChallengeManager.CurrChallengeScore = score;
        RankManager.Singleton.QuitChallenge(true);
        Pump(() => !RankManager.IsCommitingChallengeResult);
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
        Pump(() => saved);
    }

    static void Pump(Func<bool> done)
    {
        GameTestState.RunFramesUntil(done);
        Assert.True(done(), "no answer from the cloud stand-in");
    }
}
