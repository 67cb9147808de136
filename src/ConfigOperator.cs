using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One config file of the game (loaded through ResourceManager, so "Config/&lt;name&gt;"), read in
/// one of its forms:
/// - values: one "key=value" a line, read by Read and then GetIntValue / GetFloatValue /
///   GetStringValue; lines starting with "//" or "#" and blank lines are skipped;
/// - JSON: ReadAs / ReadAsyncAs give the object the whole text stands for;
/// - lines: ReadToList gives the lines, ReadTextTable the columns of each line.
/// </summary>
public class ConfigOperator
{
    private readonly string m_name;
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    /// <summary>
    /// A config with no file of its own: its values come from Read(text, ...) and Write.
    /// </summary>
    public ConfigOperator()
    {
        m_name = string.Empty;
    }

    public ConfigOperator(string name)
    {
        m_name = name;
    }

    private string LoadText()
    {
        if (string.IsNullOrEmpty(m_name))
        {
            return string.Empty;
        }
        return ResourceManager.Singleton.LoadTextFile(m_name);
    }

    #region values
    /// <summary>
    /// Reads the values of this config's file (none when there is no file).
    /// </summary>
    public void Read()
    {
        Read(LoadText(), true);
    }

    /// <summary>
    /// Reads the values written in text; clear first forgets the values read before, otherwise
    /// the new ones are added to them (a key read again takes the new value).
    /// </summary>
    public void Read(string text, bool clear)
    {
        if (clear)
        {
            m_values.Clear();
        }
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        using (StringReader reader = new StringReader(text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("//") || line.StartsWith("#"))
                {
                    continue;
                }
                int equal = line.IndexOf('=');
                if (equal <= 0)
                {
                    continue;
                }
                m_values[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
            }
        }
    }

    /// <summary>
    /// The value of key; an empty text when the config has none.
    /// </summary>
    public string GetStringValue(string key)
    {
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    /// <summary>
    /// 0 when the config has no value for key; throws when the value is not a whole number.
    /// </summary>
    public int GetIntValue(string key)
    {
        string value = GetStringValue(key);
        return value.Length == 0 ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 0 when the config has no value for key; throws when the value is not a number.
    /// </summary>
    public float GetFloatValue(string key)
    {
        string value = GetStringValue(key);
        return value.Length == 0 ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Sets the value of name; the values are not written back to a file, so the comment that
    /// would go beside it is not kept.
    /// </summary>
    public void Write(string name, string value, string comment)
    {
        m_values[name] = value;
    }

    /// <summary>
    /// Forgets the values read.
    /// </summary>
    public void Dispose()
    {
        m_values.Clear();
    }
    #endregion

    #region JSON
    /// <summary>
    /// The object the file's JSON text stands for; default(T) when there is no file.
    /// </summary>
    public T ReadAs<T>()
    {
        string text = LoadText();
        if (string.IsNullOrEmpty(text))
        {
            return default(T);
        }
        return JsonConvert.DeserializeObject<T>(text);
    }

    /// <summary>
    /// As ReadAs, with the text turned into the object off the main thread; callback gets the
    /// object (null when there is no file) on the main thread.
    /// </summary>
    public void ReadAsyncAs<T>(Action<object> callback)
    {
        string text = LoadText();
        object result = null;
        RunAsync(() =>
        {
            if (!string.IsNullOrEmpty(text))
            {
                result = JsonConvert.DeserializeObject<T>(text);
            }
        }, () =>
        {
            if (callback != null)
            {
                callback(result);
            }
        });
    }
    #endregion

    #region lines
    /// <summary>
    /// Gives callback the file's lines, trimmed and without the blank ones (null when there is no
    /// file), on the main thread once they are split.
    /// </summary>
    public void ReadToList(Action<List<string>> callback)
    {
        string text = LoadText();
        List<string> lines = null;
        RunAsync(() =>
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            lines = new List<string>();
            using (StringReader reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }
                }
            }
        }, () =>
        {
            if (callback != null)
            {
                callback(lines);
            }
        });
    }

    /// <summary>
    /// The columns of each line of text, split at any of separators (runs of them count as one);
    /// blank lines and "//" comment lines are left out.
    /// </summary>
    public List<string[]> ReadTextTable(string text, string[] separators)
    {
        List<string[]> rows = new List<string[]>();
        if (string.IsNullOrEmpty(text))
        {
            return rows;
        }
        using (StringReader reader = new StringReader(text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//"))
                {
                    continue;
                }
                rows.Add(line.Split(separators, StringSplitOptions.RemoveEmptyEntries));
            }
        }
        return rows;
    }
    #endregion

    /// <summary>
    /// Writes text as this config's file in the project's Resources/Config folder (the stage
    /// editor saves stages this way).
    /// </summary>
    public void Save(string text)
    {
        string folder = Path.Combine(Application.dataPath, "Resources/Config");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, m_name + ".txt"), text);
    }

    /// <summary>
    /// Runs work off the main thread through the application, then done on the main thread; both
    /// at once when no application runs.
    /// </summary>
    private static void RunAsync(Action work, Action done)
    {
        if (BaseApplication.BaseSingleton != null && GameEnviroment.Instance != null)
        {
            BaseApplication.BaseSingleton.RunAsync(work, done);
            return;
        }
        work();
        done();
    }
}
