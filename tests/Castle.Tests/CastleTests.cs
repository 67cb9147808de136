using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The castle side from the map, from a new save: stage 1 won for its star, then the missions
// (Config/Mission.txt: 1-1 costs one star, 2-1 two, 2-2 is the memory page of Config/Memory.txt,
// 2-3 a quiz (Config/QA1-2-3, the second answer right), 2-4 three steps; these three cost none),
// the buildings' styles (Config/BuildingGroup.txt: the well has one style, the fountain two) and
// the collections. Story graphs are not shipped: a story's actions are played on its PlayMakerFSM,
// as PlayMaker runs them.
[Collection("Engine")]
public class CastleTests
{
    private const int Well = 1;
    private const int Fountain = 2;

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

        // The next group's missions: 2-1 for two stars, the memory page, a quiz and a step mission.
        Assert.True(UIWindowManager.Singleton.IsVisible<UIMission>());
        Assert.Equal("12%", Player.Text("UIMission(Clone)/MissionBoard/Progress"));
        Assert.Equal(new[] { "2", "0", "0", "0" }, ItemStars());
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
        Vector2 part = MapGlobal.MapCamera.WorldToScreenPoint(Part(fountain).transform.position);
        EasyTouch.FingerDown(part);
        Player.Frames(70);
        EasyTouch.FingerUp(part);
        Assert.True(Player.Find("UIChangeBuilding(Clone)/CloseBtn") != null);
        Assert.Equal(Localization.Get("Purchased"), Player.Text("UIChangeBuilding(Clone)/IntroBoard/Purchased"));
        TapItem("UIChangeBuilding(Clone)", 0);
        Assert.Equal("5", Player.Text("UIChangeBuilding(Clone)/IntroBoard/PayNum"));
        Player.Tap("UIChangeBuilding(Clone)/ConfirmBtn");
        Player.Frames(5);
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeBuilding>());
        Assert.False(Shown("Fountain2"));
        Assert.True(Shown("Fountain1"));

        // Saved: on the next start the choice is read back.
        Player.Start(false);
        Assert.Equal(0, BuildingManager.Singleton.GroupSelect[Fountain]);
        Assert.True(BuildingManager.Singleton.IsBuildingUnlock(Fountain, 1));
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

        WinStageOne(false);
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
        Assert.Equal(Util.GetLocalizeReplaceKey("MemoryMissionDescFinish1"), Player.Text("UIMission(Clone)/MemoryBoard/Desc"));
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
        Assert.Equal(new[] { "2", "0", "0" }, ItemStars());

        // A story a step; the third ends the mission.
        for (int step = 1; step <= 3; step++)
        {
            TapItem("UIMission(Clone)/MissionBoard", 2);
            Assert.Equal("1-2-4S" + step, StoryManager.Singleton.CurrentStory);
            Player.FinishStory();
        }
        Assert.Equal(new[] { "2", "0" }, ItemStars());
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

    // From the start, or on the map: stage 1 played and won by the hints, back on the map, where
    // the mission window pops up.
    private static void WinStageOne(bool start = true)
    {
        if (start)
        {
            Player.Start();
            Player.FinishStory();
            Player.Tap("UIMission(Clone)/CloseBtn");
        }
        Player.PlayStageOne();
        Player.Until(() => UIWindowManager.Singleton.IsVisible<UIMission>());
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
