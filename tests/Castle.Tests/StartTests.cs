using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The start as the host runs it: the first scene, CastleAppLauncher on GlobalObject, then frames.
[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void TheLauncherLoadsTheGameAndEntersTheLoginState()
    {
        GameStart.Run();
        Assert.Equal(StateEnum.Login, CastleApplication.Singleton.CurStateEnum);
    }
}

// A start as Program.BuildFirstScene lays it, run until loaded; the application and the singletons
// of a start before are forgotten first, as a new process would have none.
static class GameStart
{
    public static void Run()
    {
        Forget();
        PlayerPrefs.Reload();
        Program.BuildFirstScene();
        // The start waits for the game's worker threads and the cloud's answers.
        GameTestState.RunFramesUntil(() => Match3Application.Singleton.LoadingFinished);
        Assert.True(Match3Application.Singleton.LoadingFinished);
    }

    public static void Forget()
    {
        FrameLoop.Reset();
        typeof(BaseApplication).GetProperty("BaseSingleton").SetValue(null, null);
        typeof(Match3Application).GetProperty("Singleton").SetValue(null, null);
        typeof(RankManager).GetProperty("Singleton").SetValue(null, null);
        typeof(TextTable).GetProperty("Singleton").SetValue(null, null);
        typeof(CameraEffectManager).GetProperty("Singleton").SetValue(null, null);
        typeof(PaymentManager).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        CloudLoginManager.Instance = null;
        foreach (Type type in typeof(SingletonClass<>).Assembly.GetTypes())
        {
            Type baseType = type.BaseType;
            if (baseType != null && baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(SingletonClass<>))
            {
                baseType.GetField("_Singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
    }
}
