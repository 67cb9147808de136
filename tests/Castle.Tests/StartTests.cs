using UnityEngine;
using Xunit;

// The start as the host runs it: the first scene, CastleAppLauncher on GlobalObject, then frames.
[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void ANewPlayerIsTakenToTheMapWithItsMainRoleAndTheFirstStory()
    {
        Player.Start();
        Assert.Equal(StateEnum.Login, CastleApplication.Singleton.CurStateEnum);
        Assert.NotNull(MapGlobal.Instance);
        Assert.NotNull(MapGlobal.MainMap.routing);
        Assert.Same(MapGlobal.MapDrag, MapGlobal.MainRole.GetComponentInParent<MapDrag>());
        Assert.Equal(CustomConfig.MainRoleInitPositionOutSide, MapGlobal.MainRole.pos);
        Assert.Equal("NewPlayer", StoryManager.Singleton.CurrentStory);
        // The terrain's pictures load once the map's resources have, then the patrol manager.
        Player.Until(() => GameObject.Find("PatrolManager(Clone)") != null);
        Assert.NotNull(GameObject.Find("PatrolManager(Clone)"));
        Assert.Empty(Player.Errors);
    }
}
