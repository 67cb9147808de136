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
    public void TheVideoButtonAWinAndTheDailyRewardGiveCoinsThatBuyAFullSetOfHearts()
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

            PlayStage();
            Quit();
            Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
            PlayStage();
            // The stage's coins: 20, and one a step left.
            int coins = 50 + Win();
            Assert.Equal(coins.ToString(), Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));

            // Stage 2 is open: the daily reward pops up once the mission window is closed.
            Player.Tap("UIMission(Clone)/CloseBtn");
            Player.Until(() => UIWindowManager.Singleton.IsVisible<UIDailyRewards>());
            Player.Tap("UIDailyRewards(Clone)/GetBtn");
            Player.Frames(60);
            Assert.False(UIWindowManager.Singleton.IsVisible<UIDailyRewards>());
            coins += 20;
            Assert.Equal(coins.ToString(), Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));

            Player.Tap("UIHud/AddHeartBtn");
            Assert.Equal("100", Player.Text("UINoMoreHearts(Clone)/CoinNum"));
            Player.Tap("UINoMoreHearts(Clone)/FullHeartBtn");
            Player.Frames(60);
            Assert.False(UIWindowManager.Singleton.IsVisible<UINoMoreHearts>());
            Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
            Assert.Equal((coins - 100).ToString(), Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
            Assert.Empty(Player.Errors);

            // Kept over a restart; the video button stays hidden for the day.
            Player.Start(false);
            Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
            Player.Frames(60);
            Assert.Equal((coins - 100).ToString(), Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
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
    public void WithNoHeartsPlayOffersThemTooFewCoinsOpenTheStoreAndAHeartComesBackInItsTime()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        for (int i = 0; i < 5; i++)
        {
            PlayStage();
            Quit();
        }
        Player.Start(false);
        Assert.Equal("0", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));

        Player.Tap("UIHud/BottomRight/PlayBtn");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UINoMoreHearts>());
        Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
        Player.Tap("UINoMoreHearts(Clone)/FullHeartBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Assert.Equal("0", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));

        // Two intervals and 630 s later: two hearts, and the next counts from the end of the two.
        UnbiasedTime.TestMoveClock(TimeSpan.FromSeconds(2 * 1800 + 630));
        Player.Frames(120);
        Assert.Equal("2", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.StartsWith("19:", Player.Text("UIHud/TopLeft/HeartBoard/HeartTime"));
        Assert.Empty(Player.Errors);
    }

    // Stage 1 from the map, through its tutorial the first time.
    static void PlayStage()
    {
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
        {
            Player.Tap("UIFTUENew(Clone)/Mask");
            Player.Swap(0, 3, 1, 3);
            Player.Frames(150);
        }
    }

    static void Quit()
    {
        Player.Tap("UIGameMenu(Clone)/PauseBtn");
        Player.Tap("UIGameMenu(Clone)/ExitBtn");
        Player.Tap("UIQuitGame(Clone)/EndGameBtn");
        Player.Frames(300);
    }

    // The hint's moves until the stage is over, then the win window's close: back on the map with
    // the coins it showed.
    static int Win()
    {
        Player.PlayByTheHints();
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIStageWin>());
        string gold = Player.Text("UIStageWin(Clone)/GoldTxt");
        // No ad is filled: the video's double does not come.
        Player.Tap("UIStageWin(Clone)/PlusRewardBtn");
        Player.Frames(60);
        Assert.Equal(gold, Player.Text("UIStageWin(Clone)/GoldTxt"));
        Player.Tap("UIStageWin(Clone)/CloseBtn");
        Player.Frames(300);
        return int.Parse(gold);
    }
}
