using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The match-3 board through the project's own code: a shipped stage (Resources/Config/LevelN) loaded
// by StageData and played on BlockArea, whose drop is DropLogic's and whose blocks are LogicBlocks;
// and once as the game plays it: GameLogic in its game area, with CapBlock views from GamePool.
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
    public void ASwapThatMakesALineClearsItDropsNewBlocksInAndTakesAStep()
    {
        BlockArea area = LoadBoard(2);
        Assert.Equal(10, area.PlayingStageData.StepLimit);
        LogicBlock[] line = { area.GetBlock(2, 0), area.GetBlock(1, 1), area.GetBlock(2, 2) };
        LogicBlock[] below = { area.GetBlock(2, 3), area.GetBlock(2, 4), area.GetBlock(2, 5) };

        // The 3 at (1,1) goes right, under the 3 at (2,0) and over the 3 at (2,2).
        Assert.True(area.MoveBlockPair(P(1, 1), P(2, 1)));
        Play(area, 0.3f);
        Assert.Same(line[1], area.GetBlock(2, 1));
        foreach (LogicBlock block in line)
        {
            Assert.True(block.IsEating());
        }

        Play(area, 3f);
        AssertBoardFullAndAtRest(area);
        Assert.Equal(9, area.PlayingStageData.StepLimit);
        for (int j = 0; j < 3; j++)
        {
            Assert.DoesNotContain(area.GetBlock(2, j), line);
        }
        // Nothing stood above the line: the three blocks under it stayed, new ones came in on top.
        for (int j = 3; j < 6; j++)
        {
            Assert.Same(below[j - 3], area.GetBlock(2, j));
        }
        Assert.True(area.PlayingStageData.CollectTargets[0].UICount >= 3);
    }

    [Fact]
    public void ASwapThatMakesNoLineIsUndoneAndTakesNoStep()
    {
        BlockArea area = LoadBoard(2);
        LogicBlock a = area.GetBlock(0, 0);
        LogicBlock b = area.GetBlock(1, 0);
        Assert.False(area.MoveBlockPair(P(0, 0), P(2, 0)));

        Assert.True(area.MoveBlockPair(P(0, 0), P(1, 0)));
        Play(area, 0.1f);
        Assert.Same(a, area.GetBlock(1, 0));
        Play(area, 1f);
        Assert.Same(a, area.GetBlock(0, 0));
        Assert.Same(b, area.GetBlock(1, 0));
        Assert.Equal(10, area.PlayingStageData.StepLimit);
        Assert.True(area.IsMovable());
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

    [Fact]
    public void TheStageIsLostWhenItsLastStepLeavesTargetsOpen()
    {
        BlockArea area = LoadBoard(2);
        area.PlayingStageData.StepLimit = 1;
        Assert.True(area.MoveBlockPair(P(1, 1), P(2, 1)));
        Assert.Equal(TGameFailReason.None, area.GetFailReason());
        Play(area, 3f);
        Assert.Equal(0, area.PlayingStageData.StepLimit);
        Assert.False(area.IsStageFinish());
        Assert.Equal(TGameFailReason.StepLimit, area.GetFailReason());
        Assert.False(area.IsMovable());
        Assert.False(area.MoveBlockPair(P(2, 4), P(2, 5)));

        // Steps bought back: play goes on.
        area.AddStep(5);
        area.SetGameFailReason(TGameFailReason.None);
        area.ProcessNest();
        Assert.True(area.IsMovable());
    }

    [Fact]
    public void StageOneStartsWithoutLinesOnItsJellyAndPlaysAMove()
    {
        BlockArea area = LoadBoard(1);
        Assert.Equal(0, area.BlockXStart);
        Assert.Equal(6, area.BlockXEnd);
        Assert.Equal(6, area.BlockYEnd);
        Assert.Equal(9, area.PlayingStageData.JellyCount);
        AssertBoardFullAndAtRest(area);
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                Assert.False(area.CheckEatLine(P(i, j)).result);
            }
        }

        List<Position> move = new List<Position>();
        Assert.True(area.FindHelpMove(move));
        Assert.True(area.MoveBlockPair(move[0], move[1]));
        Play(area, 4f);
        AssertBoardFullAndAtRest(area);
        Assert.Equal(19, area.PlayingStageData.StepLimit);
    }

    // GameState's game area is set where the state is created (OnCreate loads it).
    private class BoardState : GameState
    {
        public BoardState(GameObject gameArea)
        {
            Instance = this;
            GameArea = gameArea;
        }
    }

    [Fact]
    public void GameLogicPlaysTheSameSwapInItsGameArea()
    {
        Player.Statics.Restore();
        PropertyInfo logicSingleton = typeof(GameLogic).GetProperty("Singleton");
        bool fakeApp = CastleApplication.Singleton == null;
        bool newFtue = FtueManager.Instance == null;
        bool newItems = GameUserItemManager.Instance == null;
        IAdsAdapter ads = GlobalVars.Ads;
        GameLogic game = null;
        try
        {
            logicSingleton.SetValue(null, null);
            new CapsConfig();
            if (fakeApp)
            {
                // Only its screen size is read on the board (UIGameBackground); the launcher is not run.
                GameTestState.AppSingleton.SetValue(null, GameTestState.NewApp());
            }
            if (newFtue)
            {
                new FtueManager();
            }
            if (newItems)
            {
                CapsConfig.Instance.LoadItems();
                new GameUserItemManager();
            }
            UIWindowManager manager = new UIWindowManager();
            Transform anchor = manager.GameAnchorObject[1].transform;
            GameObject gameArea = (GameObject)Object.Instantiate(Resources.Load("StartObjects/GameArea"));
            gameArea.transform.parent = anchor;
            GameObject flyPanel = (GameObject)Object.Instantiate(Resources.Load("StartObjects/FlyPanel"));
            flyPanel.name = "FlyPanel";
            flyPanel.transform.parent = anchor;
            new BoardState(gameArea);
            GlobalVars.Ads = new TestAdsAdapter();
            GlobalVars.CurStageNum = 2;
            GlobalVars.CurStageData = StageData.LoadStageData(2);

            new GameLogic();
            game = GameLogic.Singleton;
            game.Init();
            game.SetGameFlow(TGameFlow.EGameState_Playing);
            Assert.Equal(TBlockColor.Block3, game.GetBlock(2, 0).color);

            Assert.True(game.MoveBlockPair(P(1, 1), P(2, 1)));
            for (int i = 0; i < 200; i++)
            {
                FrameLoop.RunFrame();
                game.Update();
                game.FixedUpdate();
            }
            Assert.Equal(9, game.PlayingStageData.StepLimit);
            // The three 3s went to the stage's target (their flights were launched).
            Assert.Equal(3, game.PlayingStageData.CollectTargets[0].CollectCount);
            Assert.True(game.IsDropAnimEnd());
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    CapBlock block = game.GetBlock(i, j);
                    Assert.Equal(BlockState.Normal, block.CurState);
                    Assert.True(block.transform.gameObject.activeSelf);
                    Assert.Equal(new Vector3(game.GetXPosF(i), -game.GetYPosF(j), 0), block.transform.localPosition);
                }
            }
        }
        finally
        {
            if (game != null)
            {
                game.ClearGame();
            }
            logicSingleton.SetValue(null, null);
            if (fakeApp)
            {
                GameTestState.AppSingleton.SetValue(null, null);
            }
            if (newFtue)
            {
                FtueManager.Instance = null;
            }
            if (newItems)
            {
                GameUserItemManager.Instance = null;
            }
            GameState.Instance = null;
            GlobalVars.Ads = ads;
            GlobalVars.CurStageData = null;
            GlobalVars.CurStageNum = 1;
        }
    }
}
