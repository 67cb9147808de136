using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Items and coins through the project's own code: the item prices loaded by CapsConfig from
// Resources/Config/GameItems.txt, the coins kept by PaymentManager, the items kept by
// GameUserItemManager (saved as "FreeItems" and "TimerItems"), the change not yet sent to the cloud
// kept by UserData, the shop window of a pre-game item (UIGetItem) and PreGameItem, which uses the
// items picked for a stage when play begins.
[Collection("Engine")]
public class ItemTests
{
    private const PurchasedItem Bomb = PurchasedItem.ItemPreGame_AddBomb;

    [Fact]
    public void BuyingAPreGameItemInItsWindowSpendsItsLoadedPriceOnThreeWhichAreSavedAndPicked()
    {
        StartShop(250);
        try
        {
            int price = CapsConfig.GameItems[(int)Bomb].Price;
            Assert.Equal(100, price);

            // As the stage info's empty bomb slot opens it.
            UIGetItem.Show(Bomb, "BuyPregameItem", true, false);
            UIGetItem window = UIWindowManager.Singleton.GetUIWindow<UIGetItem>();
            Assert.True(window.Visible);
            Assert.Equal("100", window.GetChildComponent<UILabel>("ItemPrice").text);
            Assert.Equal("3", window.GetChildComponent<UILabel>("ItemNum").text);

            window.GetChildComponent<UIButton>("BuyBtn").OnClick();

            Assert.Equal(150, LocalUser.Current.Coins);
            Assert.Equal(3, GameUserItemManager.Instance.GetItemCount(Bomb));
            Assert.False(window.Visible);
            // The slot of the item bought is picked for the stage.
            Assert.True(SingletonClass<PreGameItem>.Singleton.IsUse(0));
            // Saved, with the change for the cloud: coins spent, items gained (kept negative).
            PlayerPrefs.Reload();
            Assert.Equal(150, DB.GetInt("Coins"));
            Assert.Equal(-100, DB.GetInt("UserDataCoin_LocalChange"));
            Assert.Equal(-3, Util.ParseStringToIntArray(DB.GetString("UserDataItem_LocalChange"), new[] { "|" })[(int)Bomb]);
            new GameUserItemManager();
            Assert.Equal(3, GameUserItemManager.Instance.GetItemCount(Bomb));
        }
        finally
        {
            EndShop();
        }
    }

    [Fact]
    public void WithTooFewCoinsTheBuyIsRefusedAndTheCoinStoreOpensOverTheWindow()
    {
        StartShop(99);
        try
        {
            UIGetItem.Show(Bomb, "BuyPregameItem", true, false);
            UIGetItem window = UIWindowManager.Singleton.GetUIWindow<UIGetItem>();

            window.GetChildComponent<UIButton>("BuyBtn").OnClick();

            Assert.Equal(99, LocalUser.Current.Coins);
            Assert.Equal(99, DB.GetInt("Coins"));
            Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(Bomb));
            Assert.False(SingletonClass<PreGameItem>.Singleton.IsUse(0));
            Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
            Assert.Equal("BuyPregameItem", PaymentManager.GetInstance().CartType);
            // The item's window waits under the store.
            Assert.True(window.Visible);
            Assert.Equal(1, LoginState.Instance.SubWindowCount);
        }
        finally
        {
            EndShop();
        }
    }

    [Fact]
    public void ABombPickedForAStageIsUsedOnceWhenPlayBeginsAndPutsTwoBombsOnTheBoard()
    {
        StartShop(0);
        GlobalVars.cameraUI = new GameObject("CameraUI");
        GameLogic game = null;
        try
        {
            GameUserItemManager.Instance.AddItem(Bomb, 2);
            // Picked in the stage info's bomb slot.
            SingletonClass<PreGameItem>.Singleton.SetUse(0, true);
            game = StartStage(2);
            GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            Assert.Equal(0, CountBlocks(game, TBlockColor.Bomb2));

            // As the stage's target banner starts play when it has gone.
            game.SetGameFlow(TGameFlow.EGameState_Playing);
            game.CheckFTUE();

            Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(Bomb));
            Assert.Equal(2, CountBlocks(game, TBlockColor.Bomb2));
            Assert.False(SingletonClass<PreGameItem>.Singleton.IsUse(0));
            Assert.Equal(1, LocalUser.Current.GameStatistics.UsedItems[(int)Bomb]);
            // Saved, and the change for the cloud counts it (gains negative, uses positive).
            Assert.Equal(1, DB.GetIntArray("FreeItems")[(int)Bomb]);
            Assert.Equal(-1, Util.ParseStringToIntArray(DB.GetString("UserDataItem_LocalChange"), new[] { "|" })[(int)Bomb]);

            // The next check (after a move) uses nothing more.
            game.CheckFTUE();
            Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(Bomb));
            Assert.Equal(2, CountBlocks(game, TBlockColor.Bomb2));
        }
        finally
        {
            EndStage(game);
            EndShop();
        }
    }

    [Fact]
    public void AStageLostOnItsStepsGoesOnWithFiveMoreForThePacksCoinsEachContinueCostingMore()
    {
        StartShop(300);
        GlobalVars.cameraUI = new GameObject("CameraUI");
        GameLogic game = null;
        try
        {
            game = StartStage(2);
            GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            game.SetGameFlow(TGameFlow.EGameState_Playing);
            // Packs 1 and 2 of Config/GameItemPacks: five more steps for 90, then for 150 coins.
            int[] prices = { 90, 150 };
            int coins = 300;
            UIGameEnd end = null;
            foreach (int price in prices)
            {
                LoseOnSteps(game);
                end = UIWindowManager.Singleton.GetUIWindow<UIGameEnd>();
                Assert.True(end.Visible);
                Assert.Equal(price.ToString(), end.GetChildComponent<UILabel>("PlusStepCoinTxt").text);
                Assert.True(end.GetChildComponent<UIButton>("PlayOnBtn").gameObject.activeSelf);

                end.GetChildComponent<UIButton>("PlayOnBtn").OnClick();

                coins -= price;
                Assert.Equal(coins, LocalUser.Current.Coins);
                Assert.Equal(coins, DB.GetInt("Coins"));
                Assert.Equal(5, game.PlayingStageData.StepLimit);
                Assert.Equal(TGameFailReason.None, game.GetFailReason());
                Assert.False(end.Visible);
            }

            // 60 coins left, the third pack costs 250: the coin button gives way to the gift bag.
            LoseOnSteps(game);
            Assert.Equal("250", CapsConfig.GameItemPacks[(int)PurchasedItemPack.ItemAfterGame_PlusStep3].Coin.ToString());
            Assert.False(end.GetChildComponent<UIButton>("PlayOnBtn").gameObject.activeSelf);
            Assert.True(end.GetChildComponent<UIButton>("PayGiftBtn").gameObject.activeSelf);
            Assert.Equal("$0.99", end.GetChildComponent<UILabel>("GiftDiscountPrice").text);
            Assert.Equal(60, LocalUser.Current.Coins);
        }
        finally
        {
            EndStage(game);
            EndShop();
        }
    }

    // The last step is gone and the targets are not met: the board shows the game end window.
    private static void LoseOnSteps(GameLogic game)
    {
        game.PlayingStageData.StepLimit = 0;
        game.SetGameFailReason(TGameFailReason.StepLimit);
        GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
    }

    private static int CountBlocks(GameLogic game, TBlockColor color)
    {
        int count = 0;
        foreach (LogicBlock block in game.CurrentBlockArea.GetBlocks())
        {
            if (block != null && block.color == color)
            {
                count++;
            }
        }
        return count;
    }

    // The stage entered from the map: its game area and board, with no tutorial for it.
    private static GameLogic StartStage(int stage)
    {
        typeof(GameLogic).GetProperty("Singleton").SetValue(null, null);
        // The stage's own effect pools.
        s_savedFly = FlyEffectManager.Singleton;
        FlySingleton.SetValue(null, null);
        s_savedCastleFly = CastleFlySingleton.GetValue(null);
        CastleFlySingleton.SetValue(null, null);
        // The configs are read at once, not on a worker thread.
        GameEnviroment.Instance.EnableAsyncOperation = false;
        FtueManager.Instance = null;
        new FtueManager();
        return GameTestState.EnterStage(stage);
    }

    private static void EndStage(GameLogic game)
    {
        if (game != null)
        {
            game.ClearGame();
        }
        typeof(GameLogic).GetProperty("Singleton").SetValue(null, null);
        FlySingleton.SetValue(null, s_savedFly);
        CastleFlySingleton.SetValue(null, s_savedCastleFly);
        GameState.Instance = null;
        FtueManager.Instance = null;
        GlobalVars.CurStageData = null;
        GlobalVars.CurStageNum = 1;
    }

    private static void StartShop(int coins)
    {
        s_savedFlow = GlobalVars.CurAppFlow;
        s_savedUI = GlobalVars.cameraUI;
        GameTestState.StartCastle();
        LocalUser.Current.InitStatisticsData(null);
        LocalUser.Current.GameStatistics.Init();
        CapsConfig.Instance.LoadGiftBag();
        CapsConfig.Instance.LoadItems();
        s_savedItems = GameUserItemManager.Instance;
        new GameUserItemManager();
        // The store's products and the coins saved, as the loading reads them (the store answers
        // unpaid).
        s_savedPayment = PaymentManager.GetInstance();
        new PaymentManager();
        Initor.InitPayment();
        DB.SetInt("Coins", coins);
        PaymentManager.GetInstance().Init();
        // The application as the loading leaves it, on the map (the launcher is not run).
        GameTestState.StartLoginState();
    }

    private static readonly FieldInfo PaymentInstance = typeof(PaymentManager).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
    private static GameUserItemManager s_savedItems;
    private static TAppFlow s_savedFlow;
    private static GameObject s_savedUI;
    private static readonly PropertyInfo FlySingleton = typeof(FlyEffectManager).GetProperty("Singleton");
    private static readonly FieldInfo CastleFlySingleton =
        typeof(SingletonClass<CastleFlyEffectManager>).GetField("_Singleton", BindingFlags.NonPublic | BindingFlags.Static);
    private static FlyEffectManager s_savedFly;
    private static object s_savedCastleFly;
    private static PaymentManager s_savedPayment;

    private static void EndShop()
    {
        GlobalVars.CurAppFlow = s_savedFlow;
        GlobalVars.cameraUI = s_savedUI;
        GameTestState.EndLoginState();
        PaymentInstance.SetValue(null, s_savedPayment);
        GameUserItemManager.Instance = s_savedItems;
        GameTestState.End();
    }
}
