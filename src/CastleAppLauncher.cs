/*
 * Prepares the game before start: copies the build number and analytics settings into the plugin
 * environment, chooses the localization language, and returns the CastleApplication that runs the
 * game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;


public class CastleAppLauncher : BaseAppLauncher {
    //游戏App初始化
    protected override BaseApplication CreateApp() {
        GameEnviroment.Instance.clientVersionNumber = BuildVersion.clientVersionNumber;
        GameEnviromentPlugin.EnableGA = GameEnviroment.Instance.EnableGA;
        GameEnviromentPlugin.GA_GameKey = GameEnviroment.Instance.GA_GameKey;
        GameEnviromentPlugin.GA_SecretKey = GameEnviroment.Instance.GA_SecretKey;
        GameEnviromentPlugin.GAVersion = BuildVersion.GAVersion;

        string language = DB.GetString("MultiLanguageConfig");
        // A language saved in DB wins; otherwise the device language is used, with Simplified
        // Chinese mapped to the name Chinese.
        if (string.IsNullOrEmpty(language)) {
            if (SystemLanguage.ChineseSimplified == Application.systemLanguage) {
                language = "Chinese";//UnityEngine.SystemLanguage.ChineseSimplified
            } else {
                language = Application.systemLanguage.ToString();
            }
        }

        HashSet<string> languageSet = new HashSet<string>();
        // Supported names come from the Language enum range Chinese through Italian, skipping
        // Thailand, so that enum's order decides what is supported; anything else falls back to
        // English.
        for (Language i = Language.Chinese; i <= Language.Italian; ++i) {
            if (i == Language.Thailand) {
                continue;
            }
            languageSet.Add(i.ToString());
        }

        if (languageSet.Contains(language)) {
            Localization.language = language;
            Debug.Log("set systemLanguge " + language);
        } else {
            Localization.language = "English";
            Debug.Log("systemLanguge not support, set " + Localization.language);
        }
        return new CastleApplication();
    }

}
