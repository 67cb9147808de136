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

        // After the story, a finger dragged over the map moves it the same way, from where the
        // view is centred on the role (the screen's pixels to the design's units).
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Vector3 view = MapGlobal.MapTerrain.localPosition;
        Player.Drag(new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(200, -100));
        float scale = (float)CastleApplication.Singleton.Height / Screen.height;
        Assert.Equal(view.x + 200 * scale, MapGlobal.MapTerrain.localPosition.x, 1);
        Assert.Equal(view.y - 100 * scale, MapGlobal.MapTerrain.localPosition.y, 1);
        Assert.Empty(Player.Errors);
    }
}
