using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The match-3 board's rules through the project's own code: a shipped stage (Resources/Config/LevelN)
// loaded by StageData and played on BlockArea, whose drop is DropLogic's and whose blocks are
// LogicBlocks. The board as the player plays it, from the start, is StageTests'.
// Stage 2 is a fixed 6 x 6 board (x right, y down):
//   1 2 3 4 5 1
//   2 3 4 5 1 2
//   4 5 3 1 2 4
//   3 3 5 3 3 5
//   5 4 1 2 4 3
//   1 1 2 1 5 4
[Collection("Engine")]
public class BoardTests
{
    private static BlockArea LoadBoard(int level)
    {
        FrameLoop.Reset();
        new CapsConfig();
        GlobalVars.CurStageData = StageData.LoadStageData(level);
        BlockArea area = new BlockArea();
        area.Init(GlobalVars.CurStageData);
        area.InitLogic();
        area.SetGameFlow(TGameFlow.EGameState_Playing);
        return area;
    }

    private static void Play(BlockArea area, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            area.Update(0.02f);
            area.FixedUpdate();
        }
    }

    private static Position P(int x, int y)
    {
        return new Position(x, y);
    }

    private static void AssertBoardFullAndAtRest(BlockArea area)
    {
        Assert.True(area.IsDropAnimEnd());
        for (int i = area.BlockXStart; i <= area.BlockXEnd; i++)
        {
            for (int j = area.BlockYStart; j <= area.BlockYEnd; j++)
            {
                Assert.NotNull(area.GetBlock(i, j));
                Assert.Equal(BlockState.Normal, area.GetBlock(i, j).CurState);
            }
        }
    }

    [Fact]
    public void FourInARowMakesALineBombThatADoubleTapSetsOff()
    {
        BlockArea area = LoadBoard(2);
        LogicBlock moved = area.GetBlock(2, 4);
        Assert.True(area.MoveBlockPair(P(2, 4), P(2, 5)));
        Play(area, 3f);
        // The moved 1 made 1 1 1 1 on the bottom row: it stays as the bomb of that row.
        Assert.Same(moved, area.GetBlock(2, 5));
        Assert.Equal(TBlockColor.Bomb1, moved.color);
        Assert.Equal(9, area.PlayingStageData.StepLimit);

        LogicBlock[] row = new LogicBlock[6];
        for (int i = 0; i < 6; i++)
        {
            row[i] = area.GetBlock(i, 5);
        }
        area.OnDoubleTap(P(2, 5));
        Play(area, 3f);
        AssertBoardFullAndAtRest(area);
        Assert.Equal(8, area.PlayingStageData.StepLimit);
        for (int i = 0; i < 6; i++)
        {
            Assert.DoesNotContain(area.GetBlock(i, 5), row);
        }
    }

    [Fact]
    public void FiveInARowMakesAColourEaterThatEatsTheColourItIsSwappedWith()
    {
        BlockArea area = LoadBoard(2);
        Assert.True(area.MoveBlockPair(P(2, 2), P(2, 3)));
        Play(area, 3f);
        LogicBlock eater = area.GetBlock(2, 3);
        Assert.Equal(TBlockColor.EatAColor, eater.color);

        TBlockColor colour = area.GetBlock(3, 3).color;
        List<LogicBlock> ofColour = new List<LogicBlock>();
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (area.GetBlock(i, j).color == colour)
                {
                    ofColour.Add(area.GetBlock(i, j));
                }
            }
        }
        Assert.True(area.MoveBlockPair(P(2, 3), P(3, 3)));
        Play(area, 0.25f);
        Assert.True(eater.IsEating());
        Assert.All(ofColour, block => Assert.True(block.IsEating()));

        Play(area, 3f);
        AssertBoardFullAndAtRest(area);
        Assert.Equal(8, area.PlayingStageData.StepLimit);
    }
}
