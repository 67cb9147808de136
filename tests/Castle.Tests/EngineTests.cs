using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's frame loop, driven from the test, through the game's own scripts: Awake when
// the object becomes active (CastleEnviroment), Start before Update and Time's step (BuildingUpgrade),
// a coroutine waiting for the end of the frame (GameScreenshot).
[Collection("Engine")]
public class EngineTests
{
    [Fact]
    public void AwakeRunsWhenTheObjectBecomesActive()
    {
        FrameLoop.Reset();
        CastleEnviroment.Instance = null;
        GameObject go = new GameObject("GlobalObject");
        go.SetActive(false);
        CastleEnviroment env = go.AddComponent<CastleEnviroment>();
        Assert.Null(CastleEnviroment.Instance);

        go.SetActive(true);

        Assert.Same(env, CastleEnviroment.Instance);
        // The stand-in device has OpenGL ES 3 and shader level 35: no low-performance mode.
        Assert.False(env.LowPerformance);
    }

    [Fact]
    public void StartThenUpdateStepTheUpgradeFrames()
    {
        FrameLoop.Reset();
        BuildingUpgrade upgrade = MakeUpgrade();

        // Start hides every frame; Update at 1/60 s shows none yet.
        FrameLoop.RunFrame();
        Assert.Equal(new[] { false, false, false }, Shown(upgrade));

        // 0.3 s: frame (int)(0.3 / 0.14) - 1 = 1.
        FrameLoop.Run(17);
        Assert.Equal(new[] { false, true, false }, Shown(upgrade));

        // Past the end the last frame stays.
        FrameLoop.Run(60);
        Assert.Equal(new[] { false, false, true }, Shown(upgrade));
    }

    [Fact]
    public void ScreenshotCoroutineEndsAtTheEndOfTheFrame()
    {
        FrameLoop.Reset();
        GameScreenshot shot = new GameObject("Screenshot").AddComponent<GameScreenshot>();
        byte[] jpg = null;

        shot.StartCoroutine(shot.Screenshot(bytes => jpg = bytes));
        Assert.Null(jpg);

        FrameLoop.RunFrame();
        Assert.NotNull(jpg);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpg[0], jpg[1] });
    }

    static BuildingUpgrade MakeUpgrade()
    {
        GameObject go = new GameObject("BuildingUpgrade");
        Image[] frames = new Image[3];
        for (int i = 0; i < frames.Length; i++)
        {
            GameObject frame = new GameObject("Frame" + i);
            frame.transform.SetParent(go.transform, false);
            frames[i] = frame.AddComponent<Image>();
        }
        BuildingUpgrade upgrade = go.AddComponent<BuildingUpgrade>();
        upgrade.sprites = frames;
        return upgrade;
    }

    static bool[] Shown(BuildingUpgrade upgrade)
    {
        bool[] shown = new bool[upgrade.sprites.Length];
        for (int i = 0; i < shown.Length; i++) shown[i] = upgrade.sprites[i].gameObject.activeSelf;
        return shown;
    }
}
