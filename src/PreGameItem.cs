/*
 * Records which of three pre-game purchase items the player chose and applies them to the board in
 * normal game mode. useList holds one flag for each entry of Items at the same index, and isClear
 * marks that no flag has been set since the last Clear. CheckPreGameItem spends the chosen items
 * from inventory and sends analytics, then calls UseGameEndItem. UseGameEndItem turns random
 * blocks into bombs or EatAColor blocks and clears all flags, so a second check does nothing until
 * new items are chosen.
 */
using System;

public class PreGameItem : SingletonClass<PreGameItem>
{
    public readonly PurchasedItem[] Items = new PurchasedItem[]
        {
            PurchasedItem.ItemPreGame_AddBomb,
            PurchasedItem.ItemPreGame_AddEatColor,
            PurchasedItem.ItemPreGame_AddEatColorAndBomb,
        };

    /// <summary>
    /// Sized to Items by Clear, so indexes outside 0 to 2 throw in SetUse and IsUse.
    /// </summary>
    private bool[] useList;

    private bool isClear = true;

    public PreGameItem()
    {
        Clear();
    }

    public void Clear()
    {
        useList = new bool[Items.Length];
        isClear = true;
    }

    public void SetUse(int index, bool b)
    {
        // Any call marks the selection as changed, even one that sets a flag to false.
        useList[index] = b;
        isClear = false;
    }

    public void SetUse(PurchasedItem id)
    {
        // An id not found in Items is ignored.
        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i] == id)
            {
                useList[i] = true;
                isClear = false;
                break;
            }
        }
    }

    public bool IsUse(int index)
    {
        return useList[index];
    }

    public void CheckPreGameItem()
    {
        // Nothing has been chosen since the last Clear, or the choice was already applied.
        if (isClear)
        {
            return;
        }
        // Outside normal game mode the selection is kept rather than spent.
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal)
        {
            return;
        }
        for (int i = 0; i < useList.Length; i++)
        {
            if (useList[i])
            {
                GameUserItemManager.Instance.UseItem(Items[i], 1);
                if (GameEnviroment.Instance.EnableGA)
                {
                    // The analytics value is a third of the item's price, rounded down by integer
                    // division; e.g. a price of 100 logs 33.
                    int usePlayerMoneyCount = CapsConfig.GameItems[(int)Items[i]].Price / 3;
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UseItemByItem:" + Items[i].ToString(), usePlayerMoneyCount);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("UseItemByStage:" + GlobalVars.CurStageNum, usePlayerMoneyCount);
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, Items[i].ToString().Replace("_", ""), 1, "UseInGame", "UseInGame");
                }
            }
        }
        // Board changes come after inventory is spent; UseGameEndItem ends with Clear, which
        // already sets isClear.
        UseGameEndItem();
        isClear = true;
    }

    public void UseGameEndItem()
    {
        LogicBlock[,] blocks = GameLogic.Singleton.CurrentBlockArea.GetBlocks();
        UnityEngine.Transform effectParent = null;
        // Items has three entries, so useList is never empty here and the effect parent lookup
        // always runs.
        if (useList.Length > 0)
        {
            effectParent = GameState.Instance.GameArea.transform.Find("CapsPool/GameEffectPool");
        }
        BlockAreaGame mBlockArea = GameLogic.Singleton.CurrentBlockArea;
        for (int i = 0; i < useList.Length; i++)
        {
            if (useList[i])
            {
                PurchasedItem item = Items[i];
                switch (item)
                {
                    case PurchasedItem.ItemPreGame_AddBomb:
                        int num = 0;
                        // Two attempts, each with a fresh random position; an unavailable position
                        // is not retried, so fewer than two bombs can appear, and the effect is
                        // spawned on each attempt.
                        while (num < 2)
                        {
                            Position rand = GameLogic.Singleton.CurrentBlockArea.FindPregameItemRandPos();
                            if (rand.IsAvailable())
                            {
                                // A one-argument ChangeColor replaces only the color, keeping the
                                // block's special type and layers.
                                blocks[rand.x, rand.y].ChangeColor(TBlockColor.Bomb2);
                            }
                            FlyEffectManager.Singleton.AddPartileWithScale(
                                "PreGameItemEffect",
                                null,
                                mBlockArea.GetXPos(rand.x),
                                mBlockArea.GetYPos(rand.x, rand.y),
                                effectParent,
                                0,
                                1,
                                UnityEngine.Vector3.one
                            );
                            ++num;
                        }    
                        break;
                    case PurchasedItem.ItemPreGame_AddEatColor:
                        Position eatARand = GameLogic.Singleton.CurrentBlockArea.FindPregameItemRandPos();
                        if (eatARand.IsAvailable())
                        {
                            blocks[eatARand.x, eatARand.y].ChangeColor(TBlockColor.EatAColor);
                        }
                        FlyEffectManager.Singleton.AddPartileWithScale(
                            "PreGameItemEffect",
                            null,
                            mBlockArea.GetXPos(eatARand.x),
                            mBlockArea.GetYPos(eatARand.x, eatARand.y),
                            effectParent,
                            0,
                            1,
                            UnityEngine.Vector3.one
                        );
                        break;
                    case PurchasedItem.ItemPreGame_AddEatColorAndBomb:
                        // Adds one Bomb3 and one EatAColor block, each from its own random
                        // position lookup.
                        Position bomb3Rand = GameLogic.Singleton.CurrentBlockArea.FindPregameItemRandPos();
                        if (bomb3Rand.IsAvailable())
                        {
                            blocks[bomb3Rand.x, bomb3Rand.y].ChangeColor(TBlockColor.Bomb3);
                        }
                        FlyEffectManager.Singleton.AddPartileWithScale(
                            "PreGameItemEffect",
                            null,
                            mBlockArea.GetXPos(bomb3Rand.x),
                            mBlockArea.GetYPos(bomb3Rand.x, bomb3Rand.y),
                            effectParent,
                            0,
                            1,
                            UnityEngine.Vector3.one
                        );
                        Position eatBColorRand = GameLogic.Singleton.CurrentBlockArea.FindPregameItemRandPos();
                        if (eatBColorRand.IsAvailable())
                        {
                            blocks[eatBColorRand.x, eatBColorRand.y].ChangeColor(TBlockColor.EatAColor);
                        }
                        FlyEffectManager.Singleton.AddPartileWithScale(
                            "PreGameItemEffect",
                            null,
                            mBlockArea.GetXPos(eatBColorRand.x),
                            mBlockArea.GetYPos(eatBColorRand.x, eatBColorRand.y),
                            effectParent,
                            0,
                            1,
                            UnityEngine.Vector3.one
                        );
                        break;
                }
            }
        }
        // Resets every flag so the chosen items are applied only once.
        Clear();
    }
}
