using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Cloud sync from the start, as the host runs it: CASTLE_CLOUD_URL points at the cloud stand-in
// (stubs/CloudServer) on 127.0.0.1, the game registers the device's user, logs in with its token on
// the next start, uploads the progress when a stage is won and downloads it at the next login.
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
    public void TheUserLogsInAgainWithItsTokenAndTheStageWonComesBackAfterAReinstall()
    {
        // The first start registers the device's user; the settings show its number.
        Player.Start();
        Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        string token = CloudInitializing.Instance.Token;
        Assert.NotEmpty(token);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        string id = NumberShown();
        Player.PlayStageOne();
        Assert.Empty(Player.Errors);
        Assert.Equal("2", Player.Text("UIHud/BottomRight/PlayBtn/StageNum"));
        Player.Until(() => !CloudLoginManager.Instance.IsUploadingUserData);
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.CloseDailyReward();
        // Two names, some time apart, after the stage's upload: the last one taken goes up too.
        Assert.Equal("User", Rename("Alice"));
        Assert.Equal("Alice", Rename("Bob"));

        // The next start logs in with the saved token (a log-in by account would get a new one),
        // as the same user.
        Player.Start(false);
        Player.Until(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        Assert.Equal(token, CloudInitializing.Instance.Token);
        Player.Tap("UILogin(Clone)/LoginBtn");
        Player.CloseDailyReward();
        Assert.Equal(id, NumberShown());
        Assert.Equal("Bob", Rename(null));
        Assert.Empty(Player.Errors);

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
        Assert.Equal("Bob", LocalUser.Current.GetDisplayName());
        // The progress downloaded puts the starter steps at their end, each step saved.
        Assert.Equal((int)StarterStep.StartChallenge, DB.GetInt("StarterStep"));
        // Stage 2 opens the challenge: its notice (an empty window in the first commit) pops up.
        Player.Until(() => GameObject.Find("UIChallengeNotice(Clone)") != null);
        Assert.NotNull(GameObject.Find("UIChallengeNotice(Clone)"));
        Assert.Empty(Player.Errors);
    }

    // The name in the settings' name window; a new one typed and confirmed, or the window closed.
    static string Rename(string typed)
    {
        Player.Tap("UIHud/SettingBtn");
        Player.Tap("UISetting(Clone)/ChangeNameBtn");
        UIInput input = GameObject.Find("UIChangeName(Clone)/NameInput").GetComponent<UIInput>();
        string shown = input.value;
        if (typed == null)
        {
            Player.Tap("UIChangeName(Clone)/CloseBtn");
        }
        else
        {
            input.value = typed;
            Player.Tap("UIChangeName(Clone)/ConfirmBtn");
            Player.Until(() => !CloudLoginManager.Instance.IsUploadingUserData);
        }
        Player.Tap("UISetting(Clone)/CloseBtn");
        return shown;
    }

    static string NumberShown()
    {
        Player.Tap("UIHud/SettingBtn");
        string id = Player.Text("UISetting(Clone)/NumberId");
        Assert.StartsWith("ID:", id);
        Player.Tap("UISetting(Clone)/CloseBtn");
        return id;
    }
}
