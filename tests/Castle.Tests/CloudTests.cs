using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Cloud sync from the start, as the host runs it: CASTLE_CLOUD_URL points at the cloud stand-in
// (stubs/CloudServer) on 127.0.0.1, the game registers the device's user, uploads the progress when
// a stage is won and downloads it at the next login.
[Collection("Engine")]
public class CloudTests : IDisposable
{
    public CloudTests()
    {
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", CloudServer.Server.Start());
    }

    public void Dispose()
    {
        CloudServer.Server.Stop();
        Environment.SetEnvironmentVariable("CASTLE_CLOUD_URL", null);
    }

    [Fact]
    public void StageWonGoesUpAndComesBackAfterAReinstall()
    {
        Player.Start();
        WinStage1();
        Assert.Empty(Player.Errors);
        Assert.Equal("2", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        Player.Until(() => !CloudLoginManager.Instance.IsUploadingUserData);

        // The same device after a reinstall: a new save, whose user the cloud knows. The login
        // ends before the loading (the title shows) or after it (the new player's story runs).
        Player.Start();
        Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        if (Player.Find("UILogin(Clone)/LoginBtn") != null)
        {
            Player.Tap("UILogin(Clone)/LoginBtn");
        }
        else
        {
            Player.FinishStory();
            Player.Tap("UIMission(Clone)/CloseBtn");
        }
        Player.Until(() => Player.Find("UIDownloadProgress(Clone)/OkBtn") != null);
        Assert.Equal("1", Player.Text("UIDownloadProgress(Clone)/StageNum"));
        Player.Tap("UIDownloadProgress(Clone)/OkBtn");

        Assert.Equal("2", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        // Stage 2 opens the challenge: its notice (an empty window in the first commit) pops up.
        Player.Until(() => GameObject.Find("UIChallengeNotice(Clone)") != null);
        Assert.NotNull(GameObject.Find("UIChallengeNotice(Clone)"));
        Assert.Empty(Player.Errors);
    }

    // Stage 1 from a new save's map, as the player wins it: the story's end, the mission window,
    // the stage's tutorial swap, then the board's hints until the stage ends, and the win window.
    internal static void WinStage1()
    {
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.PlayStageOne();
    }
}
