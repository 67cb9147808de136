using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The store, coins and hearts from the start, by the player's taps: the coin packs on sale and a
// purchase against the store that answers unpaid; the coins of the video button, a win and the daily
// reward; hearts spent on stages, bought with coins and coming back with time.
[Collection("Engine")]
public class ShopTests
{
    [Fact]
    public void TheStoreListsThePacksAndEveryPurchaseFailsUnpaidOrOnItsReceipt()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/AddCoinBtn");

        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        List<string> packs = new List<string>();
        foreach (Transform item in GameObject.Find("NGUIRootUI/CenterAnchor/UIStore(Clone)").transform)
        {
            if (item.name == "CoinItem(Clone)" && item.gameObject.activeSelf)
            {
                packs.Add(item.Find("CoinNum").GetComponent<UILabel>().text + " " + item.Find("Price").GetComponent<UILabel>().text);
            }
        }
        Assert.Equal(new[] { "1000 $0.99", "5500 $4.99", "12000 $9.99", "25000 $19.99", "65000 $49.99", "150000 $99.99" }, packs);

        Player.Tap("UIStore(Clone)/CoinItem(Clone)");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIMessageBox>());
        Assert.Equal("The purchase failed.", Player.Text("UIMessageBox(Clone)/MessageLabel"));
        Player.Tap("UIMessageBox(Clone)/MidBtn");

        // Paid (by the store stand-in's test call): the receipt check, with no key, turns it down.
        StandardPurchasingModule.TestPaysNextPurchase("{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.1\",\"Payload\":\"{}\"}");
        Player.Tap("UIStore(Clone)/CoinItem(Clone)");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIMessageBox>());
        Assert.Equal("The purchase failed.", Player.Text("UIMessageBox(Clone)/MessageLabel"));
        Player.Frames(60);
        Assert.Equal("0", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheVideoButtonAWinAndTheDailyRewardGiveCoinsThatBuyAFullSetOfHeartsWhenNoneAreLeft()
    {
        // Online, as the host starts.
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
        try
        {
            Player.Start();
            Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
            Player.FinishStory();
            Player.Tap("UIMission(Clone)/CloseBtn");

            // The game's ad adapter gives the reward at once.
            Player.Tap("UIHud/VideoAdsBtn");
            Player.Frames(60);
            Assert.Equal("50", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Null(Player.Find("UIHud/VideoAdsBtn"));

            // Stage 1's coins: 20, and one a step left.
            Player.PlayStageOne();
            Assert.Equal("83", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));

            // Stage 2 is open: the daily reward pops up once the mission window is closed.
            Player.Tap("UIMission(Clone)/CloseBtn");
            Player.Until(() => UIWindowManager.Singleton.IsVisible<UIDailyRewards>());
            Player.Tap("UIDailyRewards(Clone)/GetBtn");
            Player.Frames(60);
            Assert.False(UIWindowManager.Singleton.IsVisible<UIDailyRewards>());
            Assert.Equal("103", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));

            // Stage 2 left five times: no hearts, and play offers them.
            for (int i = 0; i < 5; i++)
            {
                PlayAndQuit();
            }
            Player.Tap("UIHud/BottomRight/PlayBtn");
            Player.Tap("UIStageInfo(Clone)/PlayBtn");
            Assert.Equal("100", Player.Text("NoMoreHeartBoardAD/CoinNum"));
            Player.Tap("NoMoreHeartBoardAD/FullHeartBtnAD");
            // Bought: the full board shows alone, with its play button and no time to wait.
            Assert.Null(GameObject.Find("NoMoreHeartBoardAD"));
            Assert.Null(GameObject.Find("HeartTimeAD"));
            Player.Tap("HeartFullBoard/PlayBtn");
            Player.Frames(60);
            Assert.False(UIWindowManager.Singleton.IsVisible<UINoMoreHearts>());
            Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
            Assert.Equal("3", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Empty(Player.Errors);

            // Kept over a restart; the video button stays hidden for the day.
            Player.Start(false);
            Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
            Player.Frames(60);
            Assert.Equal("3", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
            Assert.Null(Player.Find("UIHud/VideoAdsBtn"));
            Assert.Empty(Player.Errors);
        }
        finally
        {
            CloudServer.Server.Stop();
            Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", null);
        }
    }

    [Fact]
    public void WithNoHeartsEachVideoGivesAHeartUpToTheDaysLastTooFewCoinsOpenTheStoreAndHeartsComeBackInTheirTime()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        for (int i = 0; i < 5; i++)
        {
            PlayAndQuit();
        }
        Player.Start(false);
        Assert.Equal("0", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));

        // Play offers hearts; each video gives one, the fifth fills them: the full board shows.
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UINoMoreHearts>());
        Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
        for (int i = 1; i <= 5; i++)
        {
            Player.Tap("NoMoreHeartBoardAD/ADBtn");
            Player.Frames(60);
            Assert.Equal(i.ToString(), Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        }
        Player.Tap("HeartFullBoard/PlayBtn");

        // Three hearts spent: the day's videos are gone, and the coins too few for the refill.
        for (int i = 0; i < 3; i++)
        {
            PlayAndQuit();
        }
        // The next start, on a device now writing dates the German way, reads the last video's day.
        Player.WithGermanDates(() =>
        {
            Player.Start(false);
            Player.Tap("UIHud/AddHeartBtn");
            Assert.Null(GameObject.Find("NoMoreHeartBoardAD"));
            Assert.True(GameObject.Find("NoMoreHeartBoard/NoVideoRewardTimes").activeInHierarchy);
        });
        Player.Tap("NoMoreHeartBoard/FullHeartBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Assert.Equal("0", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));

        // Two intervals and 630 s later: two hearts, and the next counts from the end of the two.
        UnbiasedTime.TestMoveClock(TimeSpan.FromSeconds(2 * 1800 + 630));
        Player.Frames(120);
        Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.StartsWith("19:", Player.Text("UIHud/TopLeft/HeartBoard/HeartTime"));
        Assert.Empty(Player.Errors);
    }

    // The stage entered from the map (past its tutorial the first time: stage 2's on its window,
    // stage 1's on the board) and left from the pause menu, for a heart; back on the map, the
    // mission window that a star pops up is closed.
    static void PlayAndQuit()
    {
        Player.Tap("UIHud/BottomRight/PlayBtn");
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        }
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            Player.Tap("UIFTUENew(Clone)/Mask");
            Player.Swap(0, 3, 1, 3);
            Player.Frames(150);
        }
        Player.Tap("UIGameMenu(Clone)/PauseBtn");
        Player.Tap("UIGameMenu(Clone)/ExitBtn");
        Player.Tap("UIQuitGame(Clone)/EndGameBtn");
        Player.Frames(300);
        if (UIWindowManager.Singleton.IsVisible<UIMission>())
        {
            Player.Tap("UIMission(Clone)/CloseBtn");
        }
    }
}
