using System;
using UnityEngine;
using Xunit;

// Settings and language from the start: the HUD's setting button opens UISetting, whose music and
// sound switches and whose language window (UIChangeLanguage) are saved and taken by the next start.
[Collection("Engine")]
public class SettingsTests
{
    [Fact]
    public void MusicSoundAndLanguageChosenInTheSettingsStayForTheNextStart()
    {
        Player.Start();
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Assert.Equal("MapMusic", Music());
        Player.Tap("UIHud/SettingBtn");
        Player.Tap("UISetting(Clone)/Body/Music/MusicBtn");
        Player.Tap("UISetting(Clone)/Body/Sound/SoundBtn");
        Assert.Equal("SwitchOff", Switch("Music/MusicBtn"));
        Assert.Equal("SwitchOff", Switch("Sound/SoundBtn"));
        Assert.Null(Music());
        Player.Tap("UISetting(Clone)/LanguageBtn");
        Player.Tap("UIChangeLanguage(Clone)/GermanBtn");
        Assert.Null(Player.Find("UIChangeLanguage(Clone)/GermanBtn"));
        Assert.Empty(Player.Errors);

        Player.Start(false);
        Player.FinishStory();
        Player.Tap("UIMission(Clone)/CloseBtn");
        Assert.Null(Music());
        Player.Tap("UIHud/BottomRight/PlayBtn");
        Assert.Equal("Spielen", Player.Text("UIStageInfo(Clone)/PlayTxt"));
        Player.Tap("UIStageInfo(Clone)/CloseBtn");
        Player.Tap("UIHud/SettingBtn");
        Assert.Equal("SwitchOff", Switch("Music/MusicBtn"));
        Assert.Equal("SwitchOff", Switch("Sound/SoundBtn"));
        // Switched on again, the map's music plays.
        Player.Tap("UISetting(Clone)/Body/Music/MusicBtn");
        Assert.Equal("MapMusic", Music());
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

    static string Switch(string path)
    {
        return Player.Find("UISetting(Clone)/Body/" + path).GetComponent<UIButton>().normalSprite;
    }

    static string Music()
    {
        AudioObject music = AudioController.GetCurrentMusic();
        return music == null ? null : music.audioID;
    }
}
