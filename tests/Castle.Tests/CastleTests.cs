using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The castle side from the map, from a new save: stage 1 won for its star, then the missions
// (Config/Mission.txt: 1-1 and 2-1 cost a star each, the rest none; 2-2 is the memory page of
// Config/Memory.txt, 2-3 a quiz (Config/QA1-2-3, the second answer right), 2-4 three steps;
// chapter 2's 2-2 unlocks a building in 60 s, or at once for 250 coins, and its group 4 brings the cat),
// the buildings' styles (Config/BuildingGroup.txt: the well has one style, the fountain two) and
// the collections. Story graphs are not shipped: a story's actions are played on its PlayMakerFSM,
// as PlayMaker runs them.
[Collection("Engine")]
public class CastleTests
{
    private const int Well = 1;
    private const int Fountain = 2;
    private const int Bridge = 4;

    [Fact]
    public void AMissionPaidWithTheStageStarPlaysItsStoryAndTheNextOneWantsMoreStars()
    {
        WinStageOne();
        // Back on the map with a star, the mission window pops up by itself.
        Assert.True(UIWindowManager.Singleton.IsVisible<UIMission>());
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.CloseDailyReward();
        Player.Tap("UIHud/MissionBtn");
        Assert.Equal("0%", Player.Text("UIMission(Clone)/MissionBoard/Progress"));
        Assert.Equal(new[] { "1" }, ItemStars());

        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIMission>());
        Assert.Equal("0", Player.Text("UIHud/TopRight/StarBoard/StarNum"));
        Assert.Equal("1-1-1", StoryManager.Singleton.CurrentStory);
        // The story unlocks the well: the locked building gives way to the well's first style.
        Player.PlayStoryAction(Unlock(Well));
        Assert.Null(GameObject.Find("BuildingLocked1"));
        Assert.Same(GameObject.Find("Well1").GetComponent<Building>(), BuildingManager.Singleton.BuildingGroups[Well].buidingComponent);
        Player.FinishStory();

        // The next group's missions: 2-1 for a star, the memory page, a quiz and a step mission.
        Assert.True(UIWindowManager.Singleton.IsVisible<UIMission>());
        Assert.Equal("12%", Player.Text("UIMission(Clone)/MissionBoard/Progress"));
        Assert.Equal(new[] { "1", "0", "0", "0" }, ItemStars());
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Assert.True(UIWindowManager.Singleton.IsVisible<UINoMoreStar>());
        Assert.True(string.IsNullOrEmpty(StoryManager.Singleton.CurrentStory));
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheFountainsStyleIsPickedWhenItsStoryUnlocksItAndChangedByALongPressOnIt()
    {
        WinStageOne();
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        // The story unlocks the fountain, which has two styles: the style window shows in place,
        // the first style's preview on the map.
        FsmUnlockBuilding unlock = Unlock(Fountain);
        Player.PlayStoryAction(unlock);
        Assert.True(UIWindowManager.Singleton.IsVisible<UIChangeBuilding>());
        Assert.Null(Player.Find("UIChangeBuilding(Clone)/CloseBtn"));
        Assert.True(Shown("Fountain1"));
        TapItem("UIChangeBuilding(Clone)", 1);
        Assert.False(Shown("Fountain1"));
        Player.Tap("UIChangeBuilding(Clone)/ConfirmBtn");
        Assert.True(unlock.Finished);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeBuilding>());
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.CloseDailyReward();

        // A long press on the fountain opens the window again, with its close button; the first
        // style is for sale at the group's price.
        GameObject fountain = GameObject.Find("Fountain2");
        Assert.Same(fountain.GetComponent<Building>(), BuildingManager.Singleton.BuildingGroups[Fountain].buidingComponent);
        LongPress(fountain);
        Assert.Equal("Fountain", Player.Text("UIChangeBuilding(Clone)/IntroBoard/Name"));
        Assert.Equal(Localization.Get("Purchased"), Player.Text("UIChangeBuilding(Clone)/IntroBoard/Purchased"));
        TapItem("UIChangeBuilding(Clone)", 0);
        Assert.Equal("5", Player.Text("UIChangeBuilding(Clone)/IntroBoard/PayNum"));
        Player.Tap("UIChangeBuilding(Clone)/ConfirmBtn");
        Player.Frames(5);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeBuilding>());
        Assert.False(Shown("Fountain2"));
        Assert.True(Shown("Fountain1"));

        // Saved: on the next start, and after a stage played, the map shows the choice in place of
        // the locked fountain, and its long press opens the window.
        Player.Start(false);
        Player.Tap("UILogin(Clone)/LoginBtn");
        Assert.True(BuildingManager.Singleton.IsBuildingUnlock(Fountain, 1));
        for (int i = 0; i < 2; i++)
        {
            Assert.Null(GameObject.Find("BuildingLocked2"));
            Assert.True(Shown("Fountain1"));
            LongPress(GameObject.Find("Fountain1"));
            Player.Tap("UIChangeBuilding(Clone)/CloseBtn");
            if (i == 0)
            {
                WinStageTwo();
                Player.Tap("UIMission(Clone)/CloseBtn");
            }
        }
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void APieceGotInAStoryShowsInTheCollectionTabAndTheMemoryPageIsDoneByAStyleChange()
    {
        Player.Start();
        // The first story gives the second piece; its button flies it to the mission button.
        FsmGetCollection get = new FsmGetCollection();
        get.id = new FsmInt();
        get.id.Value = 2;
        Player.PlayStoryAction(get);
        Assert.Equal("Collection2", GameObject.Find("UIGetCollection(Clone)/CollectionImg").GetComponent<UISprite>().spriteName);
        Player.Tap("UIGetCollection(Clone)/GetBtn");
        Player.Until(() => get.Finished);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIGetCollection>());
        Player.FinishStory();

        // The collection tab shows it alone; the memory tab stays greyed until group 2.
        Assert.False(Player.Find("Tab0/MemoryBtn").GetComponent<UIButton>().isEnabled);
        Player.Tap("Tab0/CollectionBtn");
        Assert.True(GameObject.Find("UIMission(Clone)/CollectionBoard/Page1") != null);
        Assert.Null(GameObject.Find("UIMission(Clone)/CollectionBoard/Page2"));
        Assert.Equal("Collection2", GameObject.Find("UIMission(Clone)/CollectionBoard/Page1/CollectionImg").GetComponent<UISprite>().spriteName);
        Assert.Equal(Localization.Get("CollectionName2"), Player.Text("UIMission(Clone)/CollectionBoard/Page1/Name"));
        Player.Tap("UIMission(Clone)/CloseBtn");

        Player.PlayStageOne();
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();
        // The memory page: the fountain, the page's second building, changed from the style first
        // seen finishes it, and its mission's story plays.
        Player.Tap("Tab0/MemoryBtn");
        Assert.Equal(string.Format(Localization.Get("MemoryFragment"), 1), Player.Text("UIMission(Clone)/MemoryBoard/Name"));
        TapItem("UIMission(Clone)/MemoryBoard", 1);
        Assert.True(Player.Find("UIChangeBuilding(Clone)/CloseBtn") != null);
        TapItem("UIChangeBuilding(Clone)", 1);
        Player.Tap("UIChangeBuilding(Clone)/ConfirmBtn");
        Assert.True(GameObject.Find("UIMission(Clone)/MemoryBoard") != null);
        Assert.Equal("The square looks as it did in the old days.", Player.Text("UIMission(Clone)/MemoryBoard/Desc"));
        Assert.Equal("1-2-2", StoryManager.Singleton.CurrentStory);
        Player.FinishStory();
        Assert.True(UIWindowManager.Singleton.IsVisible<UIGetReward>());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void AWrongAnswerStaysMarkedUntilTheRightOneAndAStepMissionEndsOnItsLastStep()
    {
        WinStageOne();
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();

        // The quiz's first answer is wrong: its story plays, the window then says so, and the
        // answer stays marked and cannot be picked again.
        TapItem("UIMission(Clone)/MissionBoard", 2);
        Assert.Equal("A Question", Player.Text("UIMissionSelect(Clone)/Title"));
        Assert.Equal("A fountain", Answer(1).Find("Content").GetComponent<UILabel>().text);
        TapAnswer(0);
        Assert.Equal("1-2-3A1", StoryManager.Singleton.CurrentStory);
        Player.FinishStory();
        Assert.Equal(Localization.Get("MissionSelectWrong"), Player.Text("UIMessageBox(Clone)/MessageLabel"));
        Player.Tap("UIMessageBox(Clone)/MidBtn");
        TapItem("UIMission(Clone)/MissionBoard", 2);
        Assert.True(Answer(0).Find("WrongBG").gameObject.activeSelf);
        Assert.False(Answer(0).Find("SelBtn").gameObject.activeSelf);
        TapAnswer(1);
        Assert.Equal("1-2-3A2", StoryManager.Singleton.CurrentStory);
        Player.FinishStory();
        Assert.Equal(new[] { "1", "0", "0" }, ItemStars());

        // A story a step; the third ends the mission.
        for (int step = 1; step <= 3; step++)
        {
            TapItem("UIMission(Clone)/MissionBoard", 2);
            Assert.Equal("1-2-4S" + step, StoryManager.Singleton.CurrentStory);
            Player.FinishStory();
        }
        Assert.Equal(new[] { "1", "0" }, ItemStars());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void PiecesGotOneAfterAnotherShowTwoASpreadAndAreReadBackOnTheNextStart()
    {
        Player.Start();
        // One window gives each piece in turn.
        foreach (int id in new[] { 2, 1, 3 })
        {
            FsmGetCollection get = new FsmGetCollection();
            get.id = new FsmInt();
            get.id.Value = id;
            Player.PlayStoryAction(get);
            Player.Tap("UIGetCollection(Clone)/GetBtn");
            Player.Until(() => get.Finished);
        }
        Player.FinishStory();
        Player.Tap("Tab0/CollectionBtn");
        Assert.Equal(new[] { "Collection2", "Collection1" }, Spread());
        Assert.Null(Player.Find("CollectionBoard/LeftBtn"));
        // The last spread holds the third piece alone.
        Player.Tap("CollectionBoard/RightBtn");
        Assert.Equal(new[] { "Collection3" }, Spread());
        Assert.Null(Player.Find("CollectionBoard/RightBtn"));
        Player.Tap("CollectionBoard/LeftBtn");
        Assert.Equal(new[] { "Collection2", "Collection1" }, Spread());

        Player.Start(false);
        Player.Tap("UIHud/MissionBtn");
        Player.Tap("Tab0/CollectionBtn");
        Assert.Equal(new[] { "Collection2", "Collection1" }, Spread());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ChapterTwosTimedMissionCountsDownAndIsSkippedForCoinsAndItsFourthGroupBringsTheCatToBeNamed()
    {
        WinStageOne();
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();
        // Group 2: the memory page (its reward, 50 coins), the quiz and the three steps; then
        // stage 2 won for the star of 2-1.
        Player.Tap("Tab0/MemoryBtn");
        TapItem("UIMission(Clone)/MemoryBoard", 1);
        TapItem("UIChangeBuilding(Clone)", 1);
        Player.Tap("UIChangeBuilding(Clone)/ConfirmBtn");
        Player.FinishStory();
        Player.Tap("UIGetReward(Clone)/CloseBtn");
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
        TapItem("UIMission(Clone)/MissionBoard", 1);
        TapAnswer(1);
        Player.FinishStory();
        for (int step = 1; step <= 3; step++)
        {
            TapItem("UIMission(Clone)/MissionBoard", 1);
            Player.FinishStory();
        }
        Player.Tap("UIMission(Clone)/CloseBtn");
        WinStageTwo();
        // 2-1, groups 3 to 5, then the chapter's reward (100 coins): chapter 2.
        for (int major = 2; major <= 5; major++)
        {
            Player.Tap("MissionBoard/ItemList/Item(Clone)");
            Player.FinishStory();
        }
        Player.Tap("UIGetReward(Clone)/CloseBtn");
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
        Assert.Equal(2, CastleMissionManager.Singleton.CurrentChapter);
        // Its 1-1; the day's reward, which waited for the windows, closed; its 2-1. The mission
        // window is now opened from the HUD.
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();
        Player.CloseDailyReward();
        Player.Tap("UIHud/MissionBtn");
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();
        Player.Tap("UIHud/MissionBtn");

        // The timed mission's story starts the bridge's unlocking: its countdown shows when the
        // story ends, and on the mission.
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        FsmUnlockBuilding unlock = Unlock(Bridge);
        unlock.delayUnlock.Value = true;
        Player.PlayStoryAction(unlock);
        Player.FinishStory();
        Assert.Matches("00:00:5[0-9]|00:01:00", Player.Text("UIBuildingUncount(Clone)/Time"));
        Assert.Equal("250", Player.Text("UIBuildingUncount(Clone)/PlusStepCoinTxt"));
        // 207 coins do not pay for the skip: the store opens.
        Assert.Equal("207", Player.Text("UIHud/TopLeft/CoinBoard/CoinNum"));
        Player.Tap("UIBuildingUncount(Clone)/SpeedUpBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIStore>());
        Player.Tap("UIStore(Clone)/CloseBtn");
        Player.Tap("UIBuildingUncount(Clone)/CloseBtn");
        Player.Tap("UIHud/MissionBtn");
        Assert.Matches("00:00:5[0-9]", Player.Text("MissionBoard/ItemList/Item(Clone)/Time"));
        Player.Tap("UIMission(Clone)/CloseBtn");
        // The next start, on a device now writing dates the German way, reads the saved times.
        Player.WithGermanDates(() =>
        {
            Player.Start(false);
            Player.Tap("UILogin(Clone)/LoginBtn");
            Player.Tap("UIHud/MissionBtn");
            Assert.Matches("00:00:[45][0-9]", Player.Text("MissionBoard/ItemList/Item(Clone)/Time"));
            Player.Tap("UIMission(Clone)/CloseBtn");
            Player.CloseDailyReward();
        });
        // The view is centred on the role again: the map is dragged to the bridge.
        Player.Drag(new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(-600, 0));
        // With the video's 50 they do: a tap on the building's overlay opens the countdown again,
        // and the skip unlocks the bridge at once and plays the mission's end.
        Player.Tap("UIHud/VideoAdsBtn");
        Player.Frames(60);
        Vector2 overlay = MapGlobal.MapCamera.WorldToScreenPoint(GameObject.Find("BuildAnim(Clone)").transform.position);
        EasyTouch.FingerDown(overlay);
        EasyTouch.FingerUp(overlay);
        Player.Frames(5);
        Player.Tap("UIBuildingUncount(Clone)/SpeedUpBtn");
        Assert.Equal(7, LocalUser.Current.Coins);
        Assert.Same(GameObject.Find("Bridge1").GetComponent<Building>(), BuildingManager.Singleton.BuildingGroups[Bridge].buidingComponent);
        Assert.Equal("2-2-2F", StoryManager.Singleton.CurrentStory);
        Player.FinishStory();

        // Group 3 done, the cat comes onto the map; group 4's story has it named.
        Assert.Null(MapGlobal.Cat);
        Player.Tap("UIHud/MissionBtn");
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        Player.FinishStory();
        Assert.NotNull(MapGlobal.Cat);
        Player.Tap("UIHud/MissionBtn");
        Player.Tap("MissionBoard/ItemList/Item(Clone)");
        FsmChangeName name = new FsmChangeName();
        name.isChangePetName = new FsmBool();
        name.isChangePetName.Value = true;
        Player.PlayStoryAction(name);
        Assert.Null(Player.Find("UIChangeName(Clone)/CloseBtn"));
        GameObject.Find("UIChangeName(Clone)/NameInput").GetComponent<UIInput>().value = "Tom";
        Player.Tap("UIChangeName(Clone)/ConfirmBtn");
        Assert.True(name.Finished);
        Player.FinishStory();
        Assert.Empty(Player.Errors);

        // On the next start the cat is on the map, with its name, and so is the bridge.
        Player.Start(false);
        Player.Tap("UILogin(Clone)/LoginBtn");
        Assert.True(Shown("Bridge1"));
        Assert.NotNull(MapGlobal.Cat);
        Assert.Equal("Tom", StoryManager.Singleton.CatName);
        Assert.Empty(Player.Errors);
    }

    // Stage 2 from the map (the bomb its window's tutorial points at picked, then put back), won in
    // five swaps on its fixed board and seeded drops; back on the map, the mission window up.
    private static void WinStageTwo()
    {
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Player.Tap("UIStageInfo(Clone)/PreGameItem0");
        Player.Tap("UIStageInfo(Clone)/PlayBtn");
        Player.Frames(300);
        int[,] swaps = { { 5, 3, 5, 4 }, { 2, 2, 2, 3 }, { 4, 4, 5, 4 }, { 1, 1, 1, 2 }, { 4, 3, 5, 3 } };
        for (int i = 0; i < swaps.GetLength(0); i++)
        {
            Player.Swap(swaps[i, 0], swaps[i, 1], swaps[i, 2], swaps[i, 3]);
            Player.Frames(150);
        }
        Player.Until(() => Player.Find("UIStageWin(Clone)/CloseBtn") != null);
        Player.Tap("UIStageWin(Clone)/CloseBtn");
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
    }

    // Stage 1 won from the start, back on the map, where the mission window pops up.
    private static void WinStageOne()
    {
        Player.WinStageOne();
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
    }

    // A long press on a building's part drawn on the map: its style window opens, with a close button.
    private static void LongPress(GameObject building)
    {
        Vector2 part = MapGlobal.MapCamera.WorldToScreenPoint(Part(building).transform.position);
        EasyTouch.FingerDown(part);
        Player.Frames(70);
        EasyTouch.FingerUp(part);
        Assert.True(Player.Find("UIChangeBuilding(Clone)/CloseBtn") != null);
    }

    private static FsmUnlockBuilding Unlock(int group)
    {
        FsmUnlockBuilding unlock = new FsmUnlockBuilding();
        unlock.groupId = group;
        unlock.delayUnlock = new FsmBool();
        return unlock;
    }

    // A click on the index-th item shown in a window's list of copied items.
    private static void TapItem(string window, int index)
    {
        List<Transform> items = new List<Transform>();
        foreach (UIButton button in GameObject.Find("NGUIRootUI/CenterAnchor/" + window).GetComponentsInChildren<UIButton>())
        {
            if (button.name == "Item(Clone)")
            {
                items.Add(button.transform);
            }
        }
        items[index].SendMessage("OnClick");
        Player.Frames(5);
    }

    // The quiz window's answer, of three.
    private static Transform Answer(int index)
    {
        return GameObject.Find("UIMissionSelect(Clone)/Answer/3A").transform.GetChild(index);
    }

    private static void TapAnswer(int index)
    {
        Answer(index).Find("SelBtn").SendMessage("OnClick");
        Player.Frames(5);
    }

    // A building's part drawn on the map.
    private static bool Shown(string building)
    {
        GameObject b = GameObject.Find(building);
        return b != null && Part(b).activeInHierarchy;
    }

    // The building's part, which the map sorts among its other objects.
    private static GameObject Part(GameObject building)
    {
        return building.GetComponent<Building>().buildingParts[0].gameObject;
    }

    // The pieces on the collection board's spread shown.
    private static string[] Spread()
    {
        List<string> pieces = new List<string>();
        foreach (UISprite sprite in GameObject.Find("UIMission(Clone)/CollectionBoard").GetComponentsInChildren<UISprite>())
        {
            pieces.Add(sprite.spriteName);
        }
        return pieces.ToArray();
    }

    // The star prices on the mission board's items shown.
    private static string[] ItemStars()
    {
        List<string> stars = new List<string>();
        foreach (UILabel label in GameObject.Find("NGUIRootUI/CenterAnchor/UIMission(Clone)/MissionBoard/ItemList").GetComponentsInChildren<UILabel>())
        {
            stars.Add(label.text);
        }
        return stars.ToArray();
    }
}
