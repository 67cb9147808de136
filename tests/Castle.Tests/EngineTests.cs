using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's frame loop, driven from the test, through the game's own scripts: Awake when
// the object becomes active (CastleEnviroment), Start before Update and Time's step (BuildingUpgrade),
// a coroutine waiting for the end of the frame (GameScreenshot); and the two object rules the game
// leans on: Instantiate points the copy at its own children, and a prefab that is not shipped makes
// what the prefab code asks for.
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
    public void AnInstantiatedUpgradeDrivesItsOwnFrames()
    {
        FrameLoop.Reset();
        BuildingUpgrade template = MakeUpgrade();
        template.gameObject.SetActive(false);

        BuildingUpgrade copy = Object.Instantiate(template);
        copy.gameObject.SetActive(true);
        FrameLoop.Run(18);

        for (int i = 0; i < 3; i++)
        {
            Assert.Same(copy.transform, copy.sprites[i].transform.parent);
            Assert.True(template.sprites[i].gameObject.activeSelf);
        }
        Assert.Equal(new[] { false, true, false }, Shown(copy));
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

    [Fact]
    public void AnUnshippedPrefabMakesWhatItsCodeAsksFor()
    {
        FrameLoop.Reset();
        GameObject area = (GameObject)Object.Instantiate(Resources.Load("StartObjects/GameArea"));

        Transform bar = area.transform.Find("Top/CoinBar");
        Assert.Equal("CoinBar", bar.name);
        Assert.Same(bar, area.transform.Find("Top/CoinBar"));
        Assert.NotNull(bar.GetComponent<Image>());
        Assert.Same(area, GameObject.Find("GameArea(Clone)/Top").transform.parent.gameObject);

        // An object made by the code itself finds nothing that was not put there.
        GameObject plain = new GameObject("Plain");
        Assert.Null(plain.transform.Find("Top"));
        Assert.Null(plain.GetComponent<Image>());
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
