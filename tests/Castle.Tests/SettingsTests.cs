using System;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// Settings and language through the game's own windows: the HUD's setting button opens UISetting,
// whose music and sound switches are saved as "Music"/"SFX" and whose language button opens
// UIChangeLanguage, whose choice is saved as "MultiLanguageConfig"; the next start takes them.
[Collection("Engine")]
public class SettingsTests : IDisposable
{
    static readonly string[] s_keys = { "MultiLanguageConfig", "Music", "SFX" };
    // The device's language, as the engine stand-in keeps it.
    static readonly FieldInfo s_deviceLanguage = typeof(Application).GetField("s_language", BindingFlags.NonPublic | BindingFlags.Static);

    readonly bool m_music = GlobalVars.UseMusic;
    readonly bool m_sfx = GlobalVars.UseSFX;

    public SettingsTests()
    {
        FrameLoop.Reset();
        foreach (string key in s_keys)
        {
            DB.DeleteKey(key);
        }
    }

    public void Dispose()
    {
        foreach (string key in s_keys)
        {
            DB.DeleteKey(key);
        }
        FrameLoop.Reset();
        Localization.language = "English";
        GlobalVars.UseMusic = m_music;
        GlobalVars.UseSFX = m_sfx;
        AudioController.EnableMusic(true);
        AudioController.Instance.DisableAudio = false;
    }

    [Fact]
    public void ChoicesMadeInTheSettingsAreSavedAndTakenByTheNextStart()
    {
        DB.SetString("MultiLanguageConfig", "English");
        Player.Start(false);
        Assert.Equal("English", Localization.language);
        // The first run turns music and sound on and saves it.
        Assert.True(GlobalVars.UseMusic);
        Assert.Equal(1, DB.GetInt("SFX"));

        Click(GameObject.Find("UIHud").transform, "SettingBtn");
        UISetting setting = UIWindowManager.Singleton.GetUIWindow<UISetting>();
        Assert.True(setting.Visible);
        Click(setting.mUIObject.transform, "MusicBtn");
        Click(setting.mUIObject.transform, "SoundBtn");
        Assert.False(GlobalVars.UseMusic);
        Assert.False(GlobalVars.UseSFX);
        Assert.False(AudioController.Instance.musicEnabled);

        Click(setting.mUIObject.transform, "LanguageBtn");
        UIChangeLanguage languages = UIWindowManager.Singleton.GetUIWindow<UIChangeLanguage>();
        Assert.True(languages.Visible);
        Click(languages.mUIObject.transform, "GermanBtn");
        Assert.Equal("German", Localization.language);
        Assert.False(languages.Visible);

        Localization.language = "English";
        GlobalVars.UseMusic = true;
        GlobalVars.UseSFX = true;
        Player.Start(false);
        Assert.Equal("German", Localization.language);
        Assert.Equal("Hinweis", Localization.Get("UIMessageTitle"));
        Assert.False(GlobalVars.UseMusic);
        Assert.False(GlobalVars.UseSFX);
        Assert.False(AudioController.Instance.musicEnabled);
    }

    [Theory]
    [InlineData("Thailand", SystemLanguage.French, "English")]     // the saved one counts even unsupported; Thailand is left out
    [InlineData("Italian", SystemLanguage.German, "Italian")]      // the last language of the range is offered
    [InlineData("", SystemLanguage.ChineseSimplified, "Chinese")]  // nothing saved: the device's, under the game's name
    [InlineData("", SystemLanguage.Arabic, "English")]             // a device language the game has not
    public void TheStartTakesTheSavedLanguageElseTheDevicesElseEnglish(string saved, SystemLanguage device, string expected)
    {
        if (saved.Length > 0)
        {
            DB.SetString("MultiLanguageConfig", saved);
        }
        s_deviceLanguage.SetValue(null, device);
        try
        {
            Localization.language = "Korean";
            FrameLoop.Reset();
            // The launcher wakes as it is added to GlobalObject and makes the application then.
            Program.BuildFirstScene();
            Assert.Equal(expected, Localization.language);
        }
        finally
        {
            s_deviceLanguage.SetValue(null, null);
        }
    }

    [Fact]
    public void MusicSwitchedBackOnPlaysTheMusicOfWhereThePlayerIs()
    {
        Player.Start(false);
        TAppFlow flow = GlobalVars.CurAppFlow;
        try
        {
            Click(GameObject.Find("UIHud").transform, "SettingBtn");
            Transform window = UIWindowManager.Singleton.GetUIWindow<UISetting>().mUIObject.transform;
            foreach (var where in new[] { Tuple.Create(TAppFlow.Map, "MapMusic"), Tuple.Create(TAppFlow.GameMode_Normal, "match"),
                Tuple.Create(TAppFlow.GameMode_Challenge, "ChallengeGame") })
            {
                GlobalVars.CurAppFlow = where.Item1;
                Click(window, "MusicBtn");
                Assert.Null(AudioController.GetCurrentMusic());
                Click(window, "MusicBtn");
                Assert.Equal(where.Item2, AudioController.GetCurrentMusic().audioID);
                Assert.Equal(1, DB.GetInt("Music"));
            }
        }
        finally
        {
            GlobalVars.CurAppFlow = flow;
        }
    }

    static void Click(Transform root, string name)
    {
        UIToolkits.FindChild(root, name).GetComponent<UIButton>().OnClick();
    }
}
