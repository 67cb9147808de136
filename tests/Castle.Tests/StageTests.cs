using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Stages played from the map as a player plays them: from a new save, through the stage info window,
// the board (swaps at the cells, the hint the game shows to follow), the win and lose windows, the
// items, the pause menu, and the stage editor a developer opens on the board.
[Collection("Engine")]
public class StageTests
{
    [Fact]
    public void StageOneIsPlayedFromTheMapWonForItsCoinsAndStarAndOpensStageTwo()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Level 1", Player.Text("UIStageInfo(Clone)/LevelNum"));
        Assert.Equal("9", Player.Text("UIStageInfo(Clone)/TargetItem/Target1/Item1/Num"));

        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("20", Player.Text("MoveStep"));
        Assert.Equal("9", Player.Text("Child0/CollectTotal"));

        // The tutorial's swap lines up three: they go, the column above them falls by one.
        GameLogic game = GameLogic.Singleton;
        TBlockColor[] above = { game.GetBlock(2, 0).color, game.GetBlock(2, 1).color, game.GetBlock(2, 2).color };
        Player.Tap("UIFTUENew(Clone)/Mask");
        Player.Swap(0, 3, 1, 3);
        Player.Frames(200);
        Assert.Equal("19", Player.Text("MoveStep"));
        Assert.Equal("6", Player.Text("Child0/CollectNum"));
        for (int j = 0; j < 3; j++)
        {
            Assert.Equal(above[j], game.GetBlock(2, j + 1).color);
        }

        // A swap that lines up nothing goes back and takes no step.
        CapBlock left = game.GetBlock(0, 6);
        CapBlock right = game.GetBlock(1, 6);
        Player.Swap(0, 6, 1, 6);
        Player.Frames(100);
        Assert.Same(left, game.GetBlock(0, 6));
        Assert.Same(right, game.GetBlock(1, 6));
        Assert.Equal("19", Player.Text("MoveStep"));

        PlayToTheEnd();
        Assert.Equal("9", Player.Text("Child0/CollectNum"));
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIStageWin>());
        Assert.Equal("33", Player.Text("UIStageWin(Clone)/GoldTxt"));
        Player.Tap("UIStageWin(Clone)/CloseBtn");
        Player.Until(() => CastleApplication.Singleton.CurStateEnum == StateEnum.Login);
        Player.Frames(60);
        Assert.NotNull(MapGlobal.Instance);
        Assert.Equal("33", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
        Assert.Equal("1", Player.Text("UIHud/TopRight/StarBoard/StarNum"));
        Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("2", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        Assert.Empty(Player.Errors);
    }

    // The player follows the hint the game shows until the stage is won or the steps are gone.
    private static void PlayToTheEnd()
    {
        List<Position> move = new List<Position>();
        GameLogic game = GameLogic.Singleton;
        while (game.GetGameFlow() == TGameFlow.EGameState_Playing && game.PlayingStageData.StepLimit > 0)
        {
            move.Clear();
            Assert.True(game.FindHelpMove(move));
            Player.Swap(move[0].x, move[0].y, move[1].x, move[1].y);
            Player.Frames(120);
        }
    }
}
