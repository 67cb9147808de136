using System;
using UnityEngine;
using Xunit;

// Settings from the start: the HUD's setting button opens UISetting, whose music, sound and
// notification switches, language window (UIChangeLanguage) and name window (UIChangeName) are
// saved and taken by the next start; its (hidden) social sign-in button; the game going to the
// background and the back key.
[Collection("Engine")]
public class SettingsTests
{
    [Fact]
    public void MusicSoundAndNotificationsSwitchedInTheSettingsStayForTheNextStart()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Assert.Equal("MapMusic", Music());
        Player.Tap("UIHud/SettingBtn");
        Assert.Equal("SwitchOff", Switch("Push/PushBtn"));
        Player.Tap("UISetting(Clone)/Body/Music/MusicBtn");
        Player.Tap("UISetting(Clone)/Body/Sound/SoundBtn");
        Player.Tap("UISetting(Clone)/Body/Push/PushBtn");
        Assert.Equal("SwitchOff", Switch("Music/MusicBtn"));
        Assert.Equal("SwitchOff", Switch("Sound/SoundBtn"));
        Assert.Equal("SwitchOn", Switch("Push/PushBtn"));
        Assert.Null(Music());
        Assert.Empty(Player.Errors);

        Player.Start(false);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Assert.Null(Music());
        Player.Tap("UIHud/SettingBtn");
        Assert.Null(AudioController.TestLastSound);
        Assert.Equal("SwitchOff", Switch("Music/MusicBtn"));
        Assert.Equal("SwitchOff", Switch("Sound/SoundBtn"));
        Assert.Equal("SwitchOn", Switch("Push/PushBtn"));
        // Switched on again, the buttons' sound is heard and the map's music plays.
        Player.Tap("UISetting(Clone)/Body/Sound/SoundBtn");
        Player.Tap("UISetting(Clone)/Body/Push/PushBtn");
        Assert.Equal("Button", AudioController.TestLastSound);
        Assert.Equal("SwitchOff", Switch("Push/PushBtn"));
        Player.Tap("UISetting(Clone)/Body/Music/MusicBtn");
        Assert.Equal("MapMusic", Music());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ALanguagePickedChangesTheTextsShownAndStaysForTheNextStart()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Play", Player.Text("UIStageInfo(Clone)/PlayTxt"));
        Player.Tap("UIStageInfo(Clone)/CloseBtn");
        Player.Tap("UIHud/SettingBtn");
        Player.Tap("UISetting(Clone)/LanguageBtn");
        // The language in use: nothing changes, the window stays.
        Player.Tap("UIChangeLanguage(Clone)/EnglishBtn");
        Assert.NotNull(Player.Find("UIChangeLanguage(Clone)/EnglishBtn"));
        Player.Tap("UIChangeLanguage(Clone)/GermanBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeLanguage>());
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Spielen", Player.Text("UIStageInfo(Clone)/PlayTxt"));
        Assert.Empty(Player.Errors);

        Player.Start(false);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Spielen", Player.Text("UIStageInfo(Clone)/PlayTxt"));
        Assert.Empty(Player.Errors);
    }

    // With no language chosen, the device's: Simplified Chinese under the game's name, and English
    // for a language the game has not.
    [Theory]
    [InlineData("ChineseSimplified", "Chinese")]
    [InlineData("Arabic", "English")]
    public void WithNoChoiceTheStartTakesTheDevicesLanguage(string device, string expected)
    {
        Environment.SetEnvironmentVariable("CASTLE_LANGUAGE", device);
        try
        {
            Player.Start();
            Assert.Equal(expected, Localization.language);
        }
        finally
        {
            Environment.SetEnvironmentVariable("CASTLE_LANGUAGE", null);
        }
    }

    // With no cloud setting the game plays offline, where a name is changed at once.
    [Fact]
    public void ANameIsKeptForTheNextStartAndAnEmptyOrFilteredOneIsRefused()
    {
        Player.Start();
        Assert.Equal(KiiLoginState.OffLine, CloudLoginManager.Instance.CurrLoginState);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/SettingBtn");
        Player.Tap("UISetting(Clone)/ChangeNameBtn");
        Assert.Equal("User", NameTyped());
        NameTyped("  ");
        Player.Tap("UIChangeName(Clone)/ConfirmBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIChangeName>());
        NameTyped("Big SHIT");
        Player.Tap("UIChangeName(Clone)/ConfirmBtn");
        Assert.Equal(Localization.Get("NameIllegal"), Player.Text("UIMessageBox(Clone)/MessageLabel"));
        Player.Tap("UIMessageBox(Clone)/MidBtn");
        Assert.True(UIWindowManager.Singleton.IsVisible<UIChangeName>());
        NameTyped("Robin");
        Player.Tap("UIChangeName(Clone)/ConfirmBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UIChangeName>());
        Assert.Empty(Player.Errors);

        // A player with a name of their own is not a new player: no story on the next start.
        Player.Start(false);
        Player.Tap("UIHud/SettingBtn");
        Player.Tap("UISetting(Clone)/ChangeNameBtn");
        Assert.Equal("Robin", NameTyped());
        Assert.Empty(Player.Errors);
    }

    // The settings' sign-in button is hidden in the first commit; its click, as the button sends
    // it, opens the sign-in window, which shows that the sign-in failed.
    [Fact]
    public void TheSocialSignInOpensItsWindowWhichShowsTheFailure()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Tap("UIHud/SettingBtn");
        EventDelegate.Execute(GameObject.Find("UISetting(Clone)").transform.Find("FacebookBtn").GetComponent<UIButton>().onClick);
        Player.Frames(5);
        Assert.Equal(Localization.Get("WaitConnectSocialFaile"), Player.Text("UISocialLoginConnect(Clone)/IntroduceLabel"));
        Assert.Equal("connectFBState2", GameObject.Find("SocialLoadingFB/FBState").GetComponent<UISprite>().spriteName);
        Player.Tap("UISocialLoginConnect(Clone)/OKBtn");
        Assert.False(UIWindowManager.Singleton.IsVisible<UISocialLoginConnect>());
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void TheBackgroundSavesThePlayTimeAndStopsTheMusicAndTheBackKeyClosesAWindow()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Player.Frames(120);
        FrameLoop.SendApplicationPause(true);
        Assert.Null(Music());
        float playTime = PlayerPrefs.GetFloat("PlayTime");
        Assert.True(playTime >= 2, "play time " + playTime);
        FrameLoop.SendApplicationPause(false);
        Player.Frames(5);
        Assert.Equal("MapMusic", Music());

        Player.Tap("UIHud/SettingBtn");
        Input.TestPressKey(KeyCode.Escape);
        Player.Frames(5);
        Assert.False(UIWindowManager.Singleton.IsVisible<UISetting>());
        Assert.Empty(Player.Errors);
    }

    static string Switch(string path)
    {
        return Player.Find("UISetting(Clone)/Body/" + path).GetComponent<UIButton>().normalSprite;
    }

    static string Music()
    {
        AudioObject music = AudioController.GetCurrentMusic();
        return music == null ? null : music.audioID;
    }

    static string NameTyped(string typed = null)
    {
        UIInput input = GameObject.Find("UIChangeName(Clone)/NameInput").GetComponent<UIInput>();
        if (typed != null)
        {
            input.value = typed;
        }
        return input.value;
    }
}
