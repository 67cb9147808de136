/*
 * Counts the fruits of a fruit stage: how many are on the board, how many are collected, how many
 * are still owed by the initial or minimum quota, and a step countdown that periodically permits
 * one more. CanGetFruit is the gate for spawning one, while AddFixedupFruit and Eat update the
 * counts as fruits appear and are collected. Small records for delayed grid processing, background
 * depth constants and per-cell grid state follow it.
 */
using UnityEngine;

public class GameFruit
{
    public int giftCount = 0;   // 动画减掉进入拼图区的果子后的果子总数

    int m_hasCollectGiftCount = 0;
    int m_needCreateGiftCount = 0;
    bool m_isCreateGiftByStep = false;
    int m_generateGiftCountDown = 0;


    public void DeepCopy(GameFruit copy)
    {
        giftCount = copy.giftCount;

        m_hasCollectGiftCount = copy.m_hasCollectGiftCount;
        m_needCreateGiftCount = copy.m_needCreateGiftCount;
        m_isCreateGiftByStep = copy.m_isCreateGiftByStep;
        m_generateGiftCountDown = copy.m_generateGiftCountDown;
    }

    public void ResetFruitData()
    {
        StageData stageData = GameLogic.Singleton.PlayingStageData;
        if (stageData.IsFruitStage())
        {
            giftCount = 0;
            m_hasCollectGiftCount = 0;
            m_needCreateGiftCount = 0;
            // A GiftCreateSpace of zero or less falls back to a 9-step interval.
            m_generateGiftCountDown = stageData.GiftCreateSpace <= 0 ? 9 : stageData.GiftCreateSpace;
            m_needCreateGiftCount = stageData.GiftInitCount;
            if (m_needCreateGiftCount < 0)
            {
                m_needCreateGiftCount = 0;
            }

            m_isCreateGiftByStep = false;
        }
    }

    public void AddFixedupFruit()
    {
        giftCount++;

        if (m_needCreateGiftCount > 0)
        {
            m_needCreateGiftCount--;
        }
    }

    public void Eat()
    {
        giftCount--;
        m_hasCollectGiftCount++;
    }


    /// <summary>
    /// Each call counts down one step; reaching zero grants one step-triggered fruit and reloads
    /// the interval. If the countdown is already 0, nothing happens.
    /// </summary>
    public void CountDownSpecialDropDown()
    {
        if (m_generateGiftCountDown > 0)
        {
            --m_generateGiftCountDown;
            if (m_generateGiftCountDown == 0)
            {
                m_isCreateGiftByStep = true;
                StageData stageData = GameLogic.Singleton.PlayingStageData;
                m_generateGiftCountDown = stageData.GiftCreateSpace <= 0 ? 9 : stageData.GiftCreateSpace;
            }
        }
    }

    public bool CanGetFruit(out int fruitIndex)
    {
        fruitIndex = -1;
        StageData stageData = GameLogic.Singleton.PlayingStageData;
        // Nothing spawns once on-board plus collected fruits reach GiftTotalCount.
        if (giftCount + m_hasCollectGiftCount < stageData.GiftTotalCount)
        {
            // Tops up the owed count to keep GiftMinInScreen on board: with a minimum of 4, 2 on
            // board and none owed, it owes 2, returns a fruit and leaves 1 owed.
            if (stageData.GiftMinInScreen > 0 && stageData.GiftMinInScreen > giftCount + m_needCreateGiftCount)
            {
                m_needCreateGiftCount = stageData.GiftMinInScreen - giftCount;
            }

            if (m_needCreateGiftCount > 0)
            {
                fruitIndex = RandomIndex();
                m_needCreateGiftCount--;
                return true;
            }
            else if (m_isCreateGiftByStep)
            {
                // The step grant is used up here even when GiftMaxInScreen prevents the spawn.
                m_isCreateGiftByStep = false;
                if (giftCount + 1 <= stageData.GiftMaxInScreen)
                {
                    fruitIndex = RandomIndex();
                    return true;
                }
            }
        }
        return false;
    }

    public int RandomIndex()
    {
        return 1;
    }
}
public class DelayProceedGrid
{
    public int x, y;
    public TBlockColor color;
    public float startTime;

    

    public bool bProceeThingsAround;
    public bool bProceeSelfGrown;
    public LogicBlock block;
    public DelayProceedGrid() { }

    public DelayProceedGrid(Position pos, TBlockColor color)
    {
        this.x = pos.x;
        this.y = pos.y;
        this.color = color;
    }

    /// <summary>
    /// Looks the block up again in the given area at the same cell, so a copy made for a copied
    /// area refers to that area's block.
    /// </summary>
    public DelayProceedGrid(DelayProceedGrid copy, BlockArea blockArea)
    {
        x = copy.x;
        y = copy.y;
        color = copy.color;
        startTime = copy.startTime;
        startTime = copy.startTime;
        bProceeThingsAround = copy.bProceeThingsAround;
        bProceeSelfGrown = copy.bProceeSelfGrown;
        block = blockArea.GetBlock(x, y);
    }
}
class GameBGDepth
{
    public const int GridBG = 0;        // 格子底图
    public const int Cat = 1;           // 英雄
    public const int Tranporter = 2;    // 传送门
    public const int TranporterGrid = 3;// 传送门格子
    public const int Ice = 4;           // 冰
    public const int GridFlash = 5;     // 格子动画
}
public class GridData
{
    public bool hasProcessThingsAround = false;

    public int hitID;

    public bool hasChangedByEat = false;
    /// <summary>
    /// 一般来说，需要消除多少个都是由它在关卡里的表现决定了，但是某些网格可以提升消除难度如水泡，需要点击两次才能消除。
    /// </summary>
    public int HP;
}
