using UnityEngine;

/// <summary>
/// Loads the game's text data (configs, tables) from Resources: a config downloaded from the
/// server takes the place of the shipped one; the shipped one is looked for in "Config/", then in
/// the folder of the current language ("En_Config/", "Cn_Config/", "German_Config/"...).
/// </summary>
public class ResourceManager
{
    private static ResourceManager s_singleton;

    /// <summary>
    /// The one made by the launcher, or one made on first use.
    /// </summary>
    public static ResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new ResourceManager();
            }
            return s_singleton;
        }
    }

    public ResourceManager()
    {
        s_singleton = this;
    }

    /// <summary>
    /// The text of the file, or string.Empty when there is none.
    /// </summary>
    public string LoadTextFile(string fileName)
    {
        string text;
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.GetConfigString(fileName, out text))
        {
            return text;
        }

        TextAsset asset = Resources.Load("Config/" + fileName) as TextAsset;
        if (asset == null)
        {
            asset = Resources.Load(LanguageFolder() + fileName) as TextAsset;
        }
        return asset != null ? asset.text : string.Empty;
    }

    private static string LanguageFolder()
    {
        if (GameEnviroment.Instance == null)
        {
            return "En_Config/";
        }
        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            return "Cn_Config/";
        }
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            return "En_Config/";
        }
        return GameEnviroment.Instance.LanguageStr + "_Config/";
    }

    /// <summary>
    /// Each fixed frame; the texts are loaded at once, so nothing is pending here.
    /// </summary>
    public void Update()
    {
    }
}
