using UnityEngine;
using Xunit;

// The start as the host runs it: the first scene, CastleAppLauncher on GlobalObject, then frames.
[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void TheLauncherLoadsTheGameAndEntersTheLoginState()
    {
        FrameLoop.Reset();
        Program.BuildFirstScene();
        for (int i = 0; i < 600 && !Match3Application.Singleton.LoadingFinished; i++)
        {
            FrameLoop.RunFrame();
        }
        Assert.True(Match3Application.Singleton.LoadingFinished);
        Assert.Equal(StateEnum.Login, CastleApplication.Singleton.CurStateEnum);
    }
}
