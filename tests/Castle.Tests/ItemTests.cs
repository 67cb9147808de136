using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Items and coins through the project's own code: the item prices loaded by CapsConfig from
// Resources/Config/GameItems.txt, the coins kept by PaymentManager, the items kept by
// GameUserItemManager (saved as "FreeItems" and "TimerItems"), the change not yet sent to the cloud
// kept by UserData. The items bought and used in a stage from the start are StageTests'.
[Collection("Engine")]
public class ItemTests
{
    private const PurchasedItem Bomb = PurchasedItem.ItemPreGame_AddBomb;

    [Fact]
    public void ATimedItemIsSpentBeforeTheLastingOnesIsReadBackAndGoesOnceItsTimeIsOut()
    {
        StartShop(0);
        try
        {
            const PurchasedItem hammer = PurchasedItem.ItemInGame_Hammer;
            GameUserItemManager items = GameUserItemManager.Instance;
            items.AddItem(hammer, 2);
            items.AddItem(hammer, 2, 24);
            Assert.Equal(4, items.GetItemCount(hammer));

            Assert.True(items.UseItem(hammer));
            Assert.Equal(3, items.GetItemCount(hammer));
            Assert.Equal(2, items.GetItemCountByItemType(hammer, GameUserItemManager.UserItemType.Normal));
            Assert.Equal(1, items.GetItemCountByItemType(GameUserItemManager.UserItemType.Time));
            // Two at once are more than the timed stock holds: nothing is taken.
            Assert.False(items.UseItem(hammer, 2));
            Assert.Equal(3, items.GetItemCount(hammer));

            // Read back on the next start, with its end time.
            new GameUserItemManager();
            items = GameUserItemManager.Instance;
            Assert.Equal(3, items.GetItemCount(hammer));
            GameUserItemManager.GameUserItem timed = items.GetItem(hammer);
            Assert.Equal(GameUserItemManager.UserItemType.Time, timed.Type);
            Assert.InRange(timed.LeftTime.TotalHours, 23.9, 24.0);

            // Started again after its end: the check, once a minute, takes it away and says so.
            string[] saved = DB.GetString("TimerItems").Split('|');
            Assert.Equal(((int)hammer).ToString(), saved[0]);
            Assert.Equal("1", saved[1]);
            DB.SetString("TimerItems", saved[0] + "|" + saved[1] + "|" + DateTime.UtcNow.AddMinutes(-1));
            new GameUserItemManager();
            items = GameUserItemManager.Instance;
            List<PurchasedItem> timedOut = new List<PurchasedItem>();
            items.OnItemTimeOut += list => list.ForEach(i => timedOut.Add(i.Item));
            // As the application does each frame.
            for (int frame = 0; frame < 61 * 60; frame++)
            {
                FrameLoop.RunFrame();
                items.Update();
            }
            Assert.Equal(new[] { hammer }, timedOut);
            Assert.Equal(2, items.GetItemCount(hammer));
            Assert.False(DB.HasKey("TimerItems"));
        }
        finally
        {
            EndShop();
        }
    }

    [Fact]
    public void AFreeBoxItemCountsAndIsSpentFirstOnlyInAStageAndIsNeverSaved()
    {
        StartShop(0);
        GlobalVars.cameraUI = new GameObject("CameraUI");
        try
        {
            const PurchasedItem resort = PurchasedItem.ItemInGame_Resort;
            GameUserItemManager items = GameUserItemManager.Instance;
            items.AddItem(resort, 1);
            string savedItems = DB.GetString("FreeItems");
            string savedChange = DB.GetString("UserDataItem_LocalChange");
            items.AddTemporaryFreeBoxItem(resort, 2);

            GlobalVars.CurAppFlow = TAppFlow.Map;
            Assert.Equal(1, items.GetItemCount(resort));
            GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
            Assert.Equal(3, items.GetItemCount(resort));

            Assert.True(items.UseItem(resort));
            Assert.Equal(2, items.GetItemCount(resort));
            Assert.Equal(1, items.GetItemCountByItemType(resort, GameUserItemManager.UserItemType.Normal));
            Assert.Equal(savedItems, DB.GetString("FreeItems"));
            Assert.Equal(savedChange, DB.GetString("UserDataItem_LocalChange"));

            // The stage is over.
            items.ClearTemporaryFreeBoxItem();
            Assert.Equal(1, items.GetItemCount(resort));
        }
        finally
        {
            EndShop();
        }
    }

    [Fact]
    public void ItemsChangedSinceTheLastUploadStayAtTheSyncButCountsTheServerDisagreesWithComeFromIt()
    {
        StartShop(0);
        try
        {
            const PurchasedItem hammer = PurchasedItem.ItemInGame_Hammer;
            GameUserItemManager items = GameUserItemManager.Instance;
            int[] server = new int[(int)PurchasedItem.None];
            LocalUser.Current.Items_Server = Util.ParseIntArrayToString(server, '|');
            items.AddItem(Bomb, 3);
            Assert.True(items.UseItem(Bomb));

            // The server has the counts before the change: the change is kept.
            SingletonClass<UserData>.Singleton.SyncDataFromServer();
            Assert.Equal(2, items.GetItemCount(Bomb));

            // The server holds other counts (played on another device): they are taken.
            server[(int)Bomb] = 1;
            server[(int)hammer] = 4;
            LocalUser.Current.Items_Server = Util.ParseIntArrayToString(server, '|');
            SingletonClass<UserData>.Singleton.SyncDataFromServer();
            Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(Bomb));
            Assert.Equal(4, GameUserItemManager.Instance.GetItemCount(hammer));
            Assert.False(DB.HasKey("UserDataItem_LocalChange"));
            Assert.Equal(LocalUser.Current.Items_Server, DB.GetString("FreeItems"));

            // The first item counts like the others.
            server[(int)PurchasedItem.ItemPreGame_PlusStep] = 2;
            LocalUser.Current.Items_Server = Util.ParseIntArrayToString(server, '|');
            SingletonClass<UserData>.Singleton.SyncDataFromServer();
            Assert.Equal(2, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
        }
        finally
        {
            EndShop();
        }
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
