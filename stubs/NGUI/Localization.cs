// Stand-in for NGUI's Localization (NGUI UI toolkit): texts by key and language, read from the
// TextAsset "Localization" (src/Resources/Localization.txt: a header line "KEY,English,...", then a
// row a key; CSV, quoted fields allowed).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static string[] mLanguages;
    static Dictionary<string, string[]> mDictionary;
    static Dictionary<string, Dictionary<string, string>> mReplaced = new Dictionary<string, Dictionary<string, string>>();
    static string mLanguage;
    static int mLanguageIndex;

    /// <summary>
    /// The current language, one of the header's column names; before it is set, the first column.
    /// A name that is not a column keeps the first column's texts.
    /// </summary>
    public static string language
    {
        get
        {
            Load();
            if (string.IsNullOrEmpty(mLanguage)) Select(mLanguages.Length > 0 ? mLanguages[0] : "English");
            return mLanguage;
        }
        set
        {
            Load();
            Select(value);
        }
    }

    /// <summary>The current language's text; an empty cell gives the first column's, a missing key the key.</summary>
    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        string lang = language;
        Dictionary<string, string> replaced;
        string text;
        if (mReplaced.TryGetValue(lang, out replaced) && replaced.TryGetValue(key, out text)) return text;
        string[] vals;
        if (!mDictionary.TryGetValue(key, out vals)) return key;
        text = mLanguageIndex < vals.Length ? vals[mLanguageIndex] : null;
        if (string.IsNullOrEmpty(text)) text = vals.Length > 0 ? vals[0] : key;
        return text;
    }

    /// <summary>
    /// Replaces texts of a language with "key = value" lines (as NGUI's dictionary files have them),
    /// and makes it the current language.
    /// </summary>
    public static void Set(string languageName, byte[] asset)
    {
        Dictionary<string, string> dict;
        if (!mReplaced.TryGetValue(languageName, out dict))
        {
            dict = new Dictionary<string, string>();
            mReplaced[languageName] = dict;
        }
        string content = asset != null ? Encoding.UTF8.GetString(asset) : "";
        foreach (string raw in content.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
        language = languageName;
    }

    static void Select(string value)
    {
        mLanguage = value;
        mLanguageIndex = 0;
        for (int i = 0; i < mLanguages.Length; ++i)
        {
            if (mLanguages[i] == value)
            {
                mLanguageIndex = i;
                break;
            }
        }
    }

    static void Load()
    {
        if (mDictionary != null) return;
        mDictionary = new Dictionary<string, string[]>();
        mLanguages = new string[0];
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        string text = asset != null ? asset.text : null;
        if (string.IsNullOrEmpty(text)) return;
        List<string[]> rows = ReadCsv(text);
        if (rows.Count == 0) return;
        string[] header = rows[0];
        mLanguages = new string[header.Length - 1];
        for (int i = 1; i < header.Length; ++i) mLanguages[i - 1] = header[i].Trim();
        for (int r = 1; r < rows.Count; ++r)
        {
            string[] row = rows[r];
            if (row.Length == 0 || string.IsNullOrEmpty(row[0])) continue;
            string[] vals = new string[row.Length - 1];
            System.Array.Copy(row, 1, vals, 0, vals.Length);
            mDictionary[row[0].Trim()] = vals;
        }
    }

    /// <summary>CSV rows: fields split by commas; a quoted field may hold commas, line breaks and "" for a quote.</summary>
    static List<string[]> ReadCsv(string text)
    {
        List<string[]> rows = new List<string[]>();
        List<string> fields = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool any = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        ++i;
                    }
                    else quoted = false;
                }
                else field.Append(c);
            }
            else if (c == '"')
            {
                quoted = true;
                any = true;
            }
            else if (c == ',')
            {
                fields.Add(field.ToString());
                field.Length = 0;
                any = true;
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                if (any || field.Length > 0)
                {
                    fields.Add(field.ToString());
                    rows.Add(fields.ToArray());
                }
                fields.Clear();
                field.Length = 0;
                any = false;
            }
            else
            {
                field.Append(c);
            }
        }
        if (any || field.Length > 0)
        {
            fields.Add(field.ToString());
            rows.Add(fields.ToArray());
        }
        return rows;
    }
}
