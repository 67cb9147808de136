using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a label of a prefab: writes the localized text of its key into the label, and again
/// when ReloadAll is called after the language changes. Without a key, the label's own text is the
/// key.
/// </summary>
public class LocalizeText : MonoBehaviour
{
    public string key;

    private static readonly List<LocalizeText> s_texts = new List<LocalizeText>();

    void Awake()
    {
        s_texts.Add(this);
    }

    void Start()
    {
        Refresh();
    }

    void OnDestroy()
    {
        s_texts.Remove(this);
    }

    public void Refresh()
    {
        UILabel label = GetComponent<UILabel>();
        if (label == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(key))
        {
            key = label.text;
        }
        if (!string.IsNullOrEmpty(key))
        {
            label.text = Localization.Get(key);
        }
    }

    /// <summary>
    /// Writes every live text again in the current language.
    /// </summary>
    public static void ReloadAll()
    {
        List<LocalizeText> texts = new List<LocalizeText>(s_texts);
        for (int i = 0; i < texts.Count; i++)
        {
            if (texts[i] != null)
            {
                texts[i].Refresh();
            }
        }
    }
}
