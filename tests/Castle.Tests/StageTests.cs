using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Stages played from the map as a player plays them: from a new save, through the stage info window,
// the board (swaps at the cells, following the hint the game shows), the win and lose windows, the
// items, the pause menu, and the stage editor that a developer opens on the board.
[Collection("Engine")]
public class StageTests
{
    [Fact]
    public void StageOneIsPlayedFromTheMapWonForItsCoinsAndStarAndOpensStageTwo()
    {
        StartStageOne();
        Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("20", Player.Text("MoveStep"));
        Assert.Equal("9", Player.Text("Child0/CollectTotal"));
        // The 7 x 7 board starts full, at rest, and with no line on it or its jelly.
        GameLogic game = GameLogic.Singleton;
        Assert.Equal(9, game.PlayingStageData.JellyCount);
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                Assert.Equal(BlockState.Normal, game.GetBlock(i, j).CurState);
                Assert.False(game.CheckEatLine(new Position(i, j)).result);
            }
        }

        // The tutorial's swap lines up three: they go, the column above them falls by one.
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

        Player.PlayByTheHints();
        Assert.Equal("9", Player.Text("Child0/CollectNum"));
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIStageWin>());
        Assert.Equal("33", Player.Text("UIStageWin(Clone)/GoldTxt"));
        // The video plays to its end: the coins double.
        Player.Tap("UIStageWin(Clone)/PlusRewardBtn");
        Player.Frames(60);
        Assert.Equal("66", Player.Text("UIStageWin(Clone)/GoldTxt"));
        Player.Tap("UIStageWin(Clone)/CloseBtn");
        Player.Until(() => CastleApplication.Singleton.CurStateEnum == StateEnum.Login);
        Player.Frames(60);
        Assert.NotNull(MapGlobal.Instance);
        Assert.Equal("66", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
        Assert.Equal("1", Player.Text("UIHud/TopRight/StarBoard/StarNum"));
        Assert.Equal("5", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("2", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void StageTwoLostOnItsStepsOffersTheGiftBagForMoreStepsAndIsRetriedForAHeart()
    {
        WinStageOne();
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Level 2", Player.Text("UIStageInfo(Clone)/LevelNum"));
        Assert.Equal("20", Player.Text("UIStageInfo(Clone)/TargetItem/Target1/Item1/Num"));
        // The bomb unlocked here: its tutorial points at its slot, the press picks it, another puts it back.
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        Player.PlayByTheHints();
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIGameEnd>());
        Assert.Equal("9", Player.Text("Item1/Num/NumCurrent"));
        Assert.Equal("20", Player.Text("Item1/Num/NumTarget"));

        // 33 coins do not buy five more steps (90): the gift bag takes the place of the coin button,
        // and the store answers its purchase unpaid.
        Assert.Null(Player.Find("UIGameEnd(Clone)/PlayOnBtn"));
        Assert.Equal("$0.99", Player.Text("UIGameEnd(Clone)/GiftDiscountPrice"));
        Player.Tap("UIGameEnd(Clone)/PayGiftBtn");
        Assert.Equal(Localization.Get("PurchaseFailed"), Player.Text("UIMessageBox(Clone)/MessageLabel"));
        Player.Tap("UIMessageBox(Clone)/MidBtn");

        Player.Tap("UIGameEnd(Clone)/GiveUpBtn");
        Assert.Equal("Retry", Player.Text("UIStageInfo(Clone)/PlayTxt"));
        Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        Assert.Equal("3", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("10", Player.Text("MoveStep"));
        Assert.Equal("0", Player.Text("Child0/CollectNum"));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ItemsGivenAndBoughtWithStageOnesCoinsGoOnTheBoardAndTheHammerBreaksABlock()
    {
        WinStageOne();
        Player.Tap("UIHud/BottomRight/PlayBtn");
        // The bomb unlocked on stage 2 is given; a press picks it.
        Assert.Equal("1", Player.Text("PreGameItem0/Num"));
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Assert.NotNull(GameObject.Find("PreGameItem0/Select"));

        // None of the colour eater: its window sells three for 15 of the 33 coins.
        Player.Tap("UIStageInfo(Clone)/PreGameItem1");
        Assert.Equal("15", Player.Text("UIGetItem(Clone)/ItemPrice"));
        Assert.Equal("3", Player.Text("UIGetItem(Clone)/ItemNum"));
        Player.Tap("UIGetItem(Clone)/BuyBtn");
        // Bought, it is picked at once (the HUD's coin label is refreshed only back on the map).
        Assert.Equal(18, LocalUser.Current.Coins);
        Assert.NotNull(GameObject.Find("PreGameItem1/Select"));
        // The 18 left do not pay the third item's 150: the coin store opens over the window.
        Player.Tap("UIStageInfo(Clone)/PreGameItem2");
        Player.Tap("UIGetItem(Clone)/BuyBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Player.Tap("UIStore(Clone)/CloseBtn");
        Player.Tap("UIGetItem(Clone)/CloseBtn");
        Assert.Equal(18, LocalUser.Current.Coins);
        Assert.Null(GameObject.Find("PreGameItem2/Select"));

        // When play begins the bomb puts two column bombs on the board, the colour eater one eater.
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        Assert.Equal(2, CountBlocks(TBlockColor.Bomb2));
        Assert.Equal(1, CountBlocks(TBlockColor.EatAColor));

        // The hammer, bought (three) for 15, is aimed at a block of the target's colour and breaks it:
        // one more collected, no step taken, one hammer gone.
        Player.Tap("UIGameHead(Clone)/BombBtn");
        Assert.Equal("15", Player.Text("UIGetItem(Clone)/ItemPrice"));
        Player.Tap("UIGetItem(Clone)/BuyBtn");
        Assert.Equal(3, LocalUser.Current.Coins);
        Assert.Equal("3", Player.Text("UIGameHead(Clone)/BombNum"));
        int x = 0;
        while (GameLogic.Singleton.GetBlock(x, 0).color != TBlockColor.Block3)
        {
            x++;
        }
        // Picked, a tap off the grid does nothing; one on a cell of the grid with no square (right
        // of the 6-wide board) puts it back.
        Player.Tap("UIGameHead(Clone)/BombBtn");
        Player.TapCell(-3, 0);
        Assert.Equal(PurchasedItem.ItemInGame_Hammer, GlobalVars.UsingItem);
        Player.TapCell(8, 3);
        Assert.Equal(PurchasedItem.None, GlobalVars.UsingItem);
        Player.Tap("UIGameHead(Clone)/BombBtn");
        Player.TapCell(x, 0);
        Player.Frames(120);
        Assert.Equal("1", Player.Text("Child0/CollectNum"));
        Assert.Equal("10", Player.Text("MoveStep"));
        Assert.Equal("2", Player.Text("UIGameHead(Clone)/BombNum"));

        Assert.Empty(Player.Errors);
    }

    private static int CountBlocks(TBlockColor color)
    {
        int count = 0;
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                count += GameLogic.Singleton.GetBlock(i, j).color == color ? 1 : 0;
            }
        }
        return count;
    }

    [Fact]
    public void ThePauseMenuStopsTheBoardGoesOnAndQuitsTheStageToTheMap()
    {
        StartStageOne();
        Player.Tap("UIFTUENew(Clone)/Mask");
        Player.Swap(0, 3, 1, 3);
        Player.Frames(200);

        // Paused right after a swap: the board stands until the menu is closed.
        List<Position> move = new List<Position>();
        GameLogic.Singleton.FindHelpMove(move);
        Player.Swap(move[0].x, move[0].y, move[1].x, move[1].y);
        Player.Tap("UIGameMenu(Clone)/PauseBtn");
        Player.Frames(200);
        Assert.Equal("19", Player.Text("MoveStep"));
        Player.Tap("UIGameMenu(Clone)/CloseBtn");
        Assert.Null(Player.Find("UIGameMenu(Clone)/CloseBtn"));
        Player.Frames(200);
        Assert.Equal("18", Player.Text("MoveStep"));

        Player.Tap("UIGameMenu(Clone)/PauseBtn");
        Player.Tap("UIGameMenu(Clone)/ExitBtn");
        Assert.Equal("9", Player.Text("UIQuitGame(Clone)/TargetItem/Child0/Item1/Num/NumTarget"));
        Player.Tap("UIQuitGame(Clone)/EndGameBtn");
        Player.Until(() => CastleApplication.Singleton.CurStateEnum == StateEnum.Login);
        Player.Frames(60);
        Assert.NotNull(MapGlobal.Instance);
        Assert.Equal("4", Player.Text("UIHud/TopLeft/HeartBoard/HeartNum"));
        Assert.Equal("1", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheStageEditorOpensOnTheBoardAppliesAnEditAndRebuildsTheBoard()
    {
        StartStageOne(true);
        Player.Tap("UIFTUENew(Clone)/Mask");
        Player.Swap(0, 3, 1, 3);
        Player.Frames(200);

        GameLogic game = GameLogic.Singleton;
        game.OnEditMode();
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStageEditor>());
        Assert.NotNull(GameObject.Find("EditLayer"));
        // The terrain tool with no grid flag chosen empties the cell tapped.
        Player.Tap("UIStageEditor(Clone)/EditTerrainBtn");
        Player.TapCell(3, 3);
        Assert.Null(game.GetBlock(3, 3));
        Assert.Equal(0, game.PlayingStageData.GridData[3, 3]);

        // Rebuilt from the stage's file, still in the editor.
        game.EditorRefreshGame();
        Player.Frames(300);
        Assert.NotNull(game.GetBlock(3, 3));
        Assert.Equal("20", Player.Text("MoveStep"));
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStageEditor>());
        Assert.Empty(Player.Errors);
    }

    // A new player ends the first story, closes the missions and enters stage 1 from the map.
    internal static void StartStageOne(bool devMode = false)
    {
        Player.Start(devMode: devMode);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Level 1", Player.Text("UIStageInfo(Clone)/LevelNum"));
        Assert.Equal("9", Player.Text("UIStageInfo(Clone)/TargetItem/Target1/Item1/Num"));
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
    }

    // Stage 1 won from a new save, back on the map with the missions and the day's reward closed.
    internal static void WinStageOne()
    {
        Player.WinStageOne();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.CloseDailyReward();
    }
}
