using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game's core classes through its own code: the saved values (DB over PlayerPrefs, with the
// encrypted core fields), the tuning that CapsConfig loads from Resources/Config as the heart and
// shop code read it, and the delayed calls of Timer.
[Collection("Engine")]
public class CoreTests
{
    private static readonly string[] SavedKeys = { "Coins", "StageAvailableCount", "HasBuyGiftBags", "HeartCount", "GetHeartTime", "FreeItems" };

    [Fact]
    public void CoinsAndEncryptedFieldsReadBackAfterAReload()
    {
        FrameLoop.Reset();
        try
        {
            // The fields that Match3Application.Init has DB encrypt.
            DB.InitEncryptionField("Coins", "StageAvailableCount", "FinishedStageCount", "PetPoint", "CurMission", "CurMissionProgress");
            DB.SetInt("Coins", 12345);
            DB.SetInt("StageAvailableCount", 7);
            DB.SetIntArray("HasBuyGiftBags", new int[] { 1, 0, 2 });
            DB.Save();

            PlayerPrefs.Reload();

            Assert.Equal(12345, DB.GetInt("Coins"));
            Assert.Equal(7, DB.GetInt("StageAvailableCount"));
            // The save file does not show the coins in clear.
            Assert.DoesNotContain("12345", PlayerPrefs.GetString("Coins"));
            // As Match3Application.LoadLocalData reads the bought gift bags: padded to the count.
            Assert.Equal(new int[] { 1, 0, 2, 0, 0 }, DB.GetIntArray("HasBuyGiftBags", 0, 5));
        }
        finally
        {
            DeleteSavedKeys();
        }
    }

    [Fact]
    public void LoadedGameItemsGiveThePricesTheHeartAndShopCodeRead()
    {
        FrameLoop.Reset();
        try
        {
            new CapsConfig();
            CapsConfig.Instance.LoadItems();
            new GameUserItemManager();

            // UINoMoreHearts sells a full set of hearts at this price, the quit check compares
            // the coins with one heart, the shop (UIGetItem) sells the hammer.
            Assert.Equal(100, CapsConfig.GameItems[(int)PurchasedItem.Item_Hearts].Price);
            Assert.Equal(20, GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price);
            Assert.Equal(90, CapsConfig.GameItems[(int)PurchasedItem.ItemInGame_Hammer].Price);
            // Every item id has its entry, in the order of the ids.
            Assert.Equal((int)PurchasedItem.None, CapsConfig.GameItems.Count);
            Assert.Equal(PurchasedItem.ItemInGame_Rainbow, CapsConfig.GameItems[(int)PurchasedItem.ItemInGame_Rainbow].Item);
        }
        finally
        {
            DeleteSavedKeys();
        }
    }

    [Fact]
    public void HeartsComeBackAtTheLoadedInterval()
    {
        FrameLoop.Reset();
        GameObject env = new GameObject("GameEnviroment");
        GameEnviroment.Instance = env.AddComponent<GameEnviroment>();
        GameEnviroment.Instance.OpenDevModeOnMobile = true;
        int heartsBefore = HeartManager.HeartCount;
        int maxBefore = HeartManager.MaxHeartCount;
        try
        {
            new CapsConfig();
            Assert.Equal(1800, HeartManager.GetHeartInterval());

            // Two intervals and a bit have passed since the last heart came back.
            DateTime last = GlobalVars.TimeUtcNow.AddSeconds(-(2 * 1800 + 100));
            HeartManager.MaxHeartCount = 5;
            HeartManager.HeartCount = 2;
            HeartManager.GetHeartTime = last;
            HeartManager.RefreshHeart();

            Assert.Equal(4, HeartManager.HeartCount);
            // The next heart counts from the end of the two whole intervals, not from now.
            Assert.Equal(last.AddSeconds(2 * 1800), HeartManager.GetHeartTime);
            Assert.Equal(4, DB.GetInt("HeartCount"));
        }
        finally
        {
            HeartManager.HeartCount = heartsBefore;
            HeartManager.MaxHeartCount = maxBefore;
            UnityEngine.Object.DestroyImmediate(env);
            GameEnviroment.Instance = null;
            DeleteSavedKeys();
        }
    }

    [Fact]
    public void ADelayedCallRunsOnceWhenItsTimeHasCome()
    {
        FrameLoop.Reset();
        float start = Timer.s_currentTime;
        List<float> calls = new List<float>();
        Timer.AddDelayFunc(0.5f, () => calls.Add(Timer.s_currentTime - start));

        // As BaseApplication moves the clock on each frame.
        for (int frame = 0; frame < 20; frame++)
        {
            Timer.s_currentTime += 0.1f;
            Timer.Update();
            if (frame < 3)
            {
                Assert.Empty(calls);
            }
        }

        Assert.Single(calls);
        Assert.InRange(calls[0], 0.5f - 0.001f, 0.6f + 0.001f);
    }

    private static void DeleteSavedKeys()
    {
        for (int i = 0; i < SavedKeys.Length; i++)
        {
            PlayerPrefs.DeleteKey(SavedKeys[i]);
        }
        PlayerPrefs.Save();
    }
}
