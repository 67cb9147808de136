/*
 * Language picker: each button handler sets Localization.language and the matching Language enum,
 * doing nothing when that language is already active, then calls OnChangeLanguage. That method
 * stores the choice, resets the cached language string and the FTUE, refreshes the HUD heart
 * display, closes the popup, destroys the listed hidden windows and the game UI, and reloads all
 * localized text. OnShow places the mark over the current language's button.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIChangeLanguage : UIWindow
{
	private Transform m_mark;
	public override void OnCreate()
	{
		base.OnCreate ();
		m_mark = GetChildComponent<Transform>("Mark");
		AddChildComponentMouseClick("CloseBtn", OnBackKey);
		AddChildComponentMouseClick("EnglishBtn", OnEnglishBtn);
		AddChildComponentMouseClick("RussianBtn", OnRussianBtn);
		AddChildComponentMouseClick("SpanishBtn", OnSpanishBtn);
		AddChildComponentMouseClick("ChineseBtn", OnChineseBtn);
		AddChildComponentMouseClick("FrenchBtn", OnFrenchBtn);
		AddChildComponentMouseClick("GermanBtn", OnGermanBtn);
		AddChildComponentMouseClick("ChineseTraditionalBtn", OnChineseTraditionalBtn);
		AddChildComponentMouseClick("JapaneseBtn", OnJapaneseBtn);
		AddChildComponentMouseClick("KoreanBtn", OnKoreanBtn);
		AddChildComponentMouseClick("PortugueseBtn", OnPortugueseBtn);
	}

	public override void OnShow()
	{
		base.OnShow();
		// Button names are the language string plus Btn, e.g. French gives FrenchBtn, so each
		// language value needs a matching child.
		var btn = GetChildComponent<Transform>(Localization.language+"Btn");
		m_mark.localPosition = btn.localPosition;
	}

	void OnEnglishBtn()
	{
		// Reselecting the active language returns early, so nothing is saved or reloaded.
		if (Localization.language == "English")
		{
			return;
		}
		// Both the string and the enum must be set, and OnChangeLanguage saves only the string.
		Localization.language = "English";
		GameEnviroment.Instance.CurLanguage = Language.English;
        OnChangeLanguage();
	}
	
	void OnRussianBtn()
	{
		if (Localization.language == "Russian")
		{
			return;
		}
		Localization.language = "Russian";
		GameEnviroment.Instance.CurLanguage = Language.Russian;
        OnChangeLanguage();
	}
	
	void OnSpanishBtn()
	{
		if (Localization.language == "Spanish")
		{
			return;
		}
		Localization.language = "Spanish";
		GameEnviroment.Instance.CurLanguage = Language.Spanish;
		OnChangeLanguage();
	}
	
	void OnChineseBtn()
	{
		if (Localization.language == "Chinese")
		{
			return;
		}
		Localization.language = "Chinese";
		GameEnviroment.Instance.CurLanguage = Language.Chinese;
		OnChangeLanguage();
	}
	void OnFrenchBtn()
	{
		if (Localization.language == "French")
		{
			return;
		}
		Localization.language = "French";
		GameEnviroment.Instance.CurLanguage = Language.French;
        OnChangeLanguage();
	}
	void OnGermanBtn()
	{
		if (Localization.language == "German")
		{
			return;
		}
		Localization.language = "German";
		GameEnviroment.Instance.CurLanguage = Language.German;
        OnChangeLanguage();
	}
	
	void OnChineseTraditionalBtn()
	{
		if (Localization.language == "ChineseTraditional")
		{
			return;
		}
		Localization.language = "ChineseTraditional";
		GameEnviroment.Instance.CurLanguage = Language.ChineseTraditional;
		OnChangeLanguage();
	}
	
	void OnJapaneseBtn()
	{
		if (Localization.language == "Japanese")
		{
			return;
		}
		Localization.language = "Japanese";
		GameEnviroment.Instance.CurLanguage = Language.Japanese;
		OnChangeLanguage();
	}
	void OnKoreanBtn()
	{
		if (Localization.language == "Korean")
		{
			return;
		}
		Localization.language = "Korean";
		GameEnviroment.Instance.CurLanguage = Language.Korean;
		OnChangeLanguage();
	}
	void OnPortugueseBtn()
	{
		if (Localization.language == "Portuguese")
		{
			return;
		}
		Localization.language = "Portuguese";
		GameEnviroment.Instance.CurLanguage = Language.Portuguese;
		OnChangeLanguage();
	}

	void OnChangeLanguage()
	{
		// Stores the language string under the MultiLanguageConfig key.
		DB.SetString("MultiLanguageConfig", Localization.language);
		GameEnviroment.Instance.LanguageStr = "";
		// Marks the FTUE for reload before InitFtue rebuilds it.
		FtueManager.SetNeedReload();
		FtueManager.Instance.InitFtue();
		SingletonClass<HudManager>.Instance.RefreshHeart(false);
		// Closes this popup before windows are destroyed.
		LoginState.Instance.ClosePopUpWindow(true, true);
		var needDestroyUIList = new HashSet<string>();
		needDestroyUIList.Add(nameof(UICloudConnect));
		// Passes a set holding only the UICloudConnect name to DestroyInvisibleWindow.
		UIWindowManager.Singleton.DestroyInvisibleWindow(needDestroyUIList);
		// Skips game UI teardown when no GameLogic singleton exists.
		if (GameLogic.Singleton != null)
		{
			GameLogic.Singleton.OnDestroyGameUI();
		}
        
		// Runs last, so text refreshes after the language, FTUE and windows are updated.
		LocalizeText.ReloadAll();
	}
}
