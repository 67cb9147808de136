using UnityEngine;
using Xunit;

// The tutorials from the start (Resources/Config/Ftue.txt): stage 1's game tutorial says a word,
// then lets only its swap (0,3)-(1,3) through; the map tutorial of the bomb unlocked on stage 2's
// info window waits for the press of the bomb's slot. A finished tutorial is saved as done.
[Collection("Engine")]
public class TutorialTests
{
    [Fact]
    public void StageOnesTutorialSpeaksLetsOnlyItsSwapThroughAndIsNotShownAgain()
    {
        StageTests.StartStageOne();
        Assert.Equal(Localization.Get("Ftue1_1"), Player.Text("UIFTUENew(Clone)/DialogText"));
        // The first step only speaks: its swap is refused until a tap.
        Player.Swap(0, 3, 1, 3);
        Player.Tap("UIFTUENew(Clone)/Mask");
        Assert.Equal(Localization.Get("Ftue1_2"), Player.Text("UIFTUENew(Clone)/DialogText"));

        // Another line (4 4 4 in row 2), the same pair swapped from the other side, and a tap do
        // not end the swap step.
        Player.Swap(5, 2, 4, 2);
        Player.Swap(1, 3, 0, 3);
        Player.Tap("UIFTUENew(Clone)/Mask");
        Player.Frames(100);
        Assert.Equal(Localization.Get("Ftue1_2"), Player.Text("UIFTUENew(Clone)/DialogText"));
        Assert.Equal("20", Player.Text("MoveStep"));

        Player.Swap(0, 3, 1, 3);
        Player.Frames(200);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIFTUENew>());
        Assert.Equal("19", Player.Text("MoveStep"));
        Assert.Equal(TGameFlow.EGameState_Playing, GameLogic.Singleton.GetGameFlow());
        Assert.Empty(Player.Errors);

        // Saved as done: on the next start, stage 1 begins without it.
        Player.Start(false);
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIFTUENew>());
        Assert.Equal(TGameFlow.EGameState_Playing, GameLogic.Singleton.GetGameFlow());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheBombsMapTutorialWaitsForThePressOfItsSlotAndIsNotShownAgain()
    {
        StageTests.WinStageOne();
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal(Localization.Get("ItemDesc12"), Player.Text("UIFTUENew(Clone)/DialogText"));
        // It points at the slot: a tap elsewhere does not end it, the slot's press does.
        Player.Tap("UIFTUENew(Clone)/Mask");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIFTUENew>());
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIFTUENew>());
        Assert.NotNull(GameObject.Find("PreGameItem0/Select"));

        Player.Tap("UIStageInfo(Clone)/CloseBtn");
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStageInfo>());
        Assert.False(UIWindowManager.Singleton.IsVisible<UIFTUENew>());
        Assert.Empty(Player.Errors);
    }
}
