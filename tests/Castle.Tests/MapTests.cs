using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The castle map's building unlock through the project's own code: a mission is paid for with stars
// (CastleMissionManager, data in Resources/Config/Mission.txt), and its story's unlock action
// (FsmUnlockBuilding, which the story graph runs) unlocks the building group in BuildingManager
// (groups in Resources/Config/BuildingGroup.txt), which saves it. Mission 1-1 costs one star and
// group 1 (the well) has one building.
[Collection("Engine")]
public class MapTests
{
    private const int FirstMission = 101;
    private const int WellGroup = 1;

    [Fact]
    public void AMissionPaidWithItsStarsUnlocksTheBuildingGroupAndSavesIt()
    {
        StartMap();
        try
        {
            // Exactly the price: the last star pays for it.
            SingletonClass<UserData>.Singleton.Star = 1;
            Assert.False(SingletonClass<BuildingManager>.Singleton.IsBuildingGroupUnlock(WellGroup));

            Assert.True(SingletonClass<CastleMissionManager>.Singleton.FinishMission(FirstMission));
            Assert.Equal(0, SingletonClass<UserData>.Singleton.Star);
            Assert.Equal("1-1-1", SingletonClass<StoryManager>.Singleton.CurrentStory);

            // The story's unlock step, on the group's locked building in the map: it gives way to
            // the group's first style ("Map/Object/Well1").
            BuildingLocked locked = new GameObject("WellLocked").AddComponent<BuildingLocked>();
            locked.buildingGroup = WellGroup;
            SingletonClass<BuildingManager>.Singleton.BuildingGroups[WellGroup].buidingComponent = locked;
            FsmUnlockBuilding unlock = new FsmUnlockBuilding();
            unlock.groupId = WellGroup;
            unlock.delayUnlock = new FsmBool();
            unlock.OnEnter();
            Assert.True(unlock.Finished);
            Building well = SingletonClass<BuildingManager>.Singleton.BuildingGroups[WellGroup].buidingComponent;
            Assert.NotSame(locked, well);
            Assert.IsNotType<BuildingLocked>(well);

            // What was saved reads back in a fresh manager, as on the next start of the game.
            BuildingManager reloaded = new BuildingManager();
            Assert.True(reloaded.IsBuildingGroupUnlock(WellGroup));
            Assert.True(reloaded.IsBuildingUnlock(WellGroup, 0));
            Assert.Equal(0, reloaded.GroupSelect[WellGroup]);
            Assert.False(reloaded.IsBuildingGroupUnlock(WellGroup + 1));
            Assert.Equal(0, DB.GetInt("UserDataStar"));
        }
        finally
        {
            GameTestState.End();
        }
    }

    [Fact]
    public void AMissionThatCostsMoreStarsThanThePlayerHasIsRefusedAndUnlocksNothing()
    {
        StartMap();
        try
        {
            SingletonClass<UserData>.Singleton.Star = 0;

            Assert.False(SingletonClass<CastleMissionManager>.Singleton.FinishMission(FirstMission));
            Assert.Equal(0, SingletonClass<UserData>.Singleton.Star);
            // No story started, the mission is still on offer, and the group stays locked.
            Assert.True(string.IsNullOrEmpty(SingletonClass<StoryManager>.Singleton.CurrentStory));
            Assert.Contains(SingletonClass<CastleMissionManager>.Singleton.CurrentMissions, m => m.id == FirstMission);
            Assert.False(SingletonClass<BuildingManager>.Singleton.IsBuildingGroupUnlock(WellGroup));
            Assert.False(new BuildingManager().IsBuildingGroupUnlock(WellGroup));
        }
        finally
        {
            GameTestState.End();
        }
    }

    // A first start (nothing saved, the HUD under the UI root, the game's settings objects) on the
    // loaded map as a story reaches it: its terrain and the main role.
    private static void StartMap()
    {
        GameTestState.StartCastle();
        MapGlobal.MapTerrain = new GameObject("MapTerrain").transform;
        GameTestState.AddMainRole();
    }
}
