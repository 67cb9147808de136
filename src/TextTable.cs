/*
 * Wraps one ConfigOperator as a single shared text table: it looks up strings by key, and loads
 * extra key maps and tab- or space-separated tables from files through ResourceManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextTable {

    ConfigOperator _textConfig;

	/// <summary>
	/// A second construction throws, so only the first instance becomes Singleton.
	/// </summary>
	public TextTable () {
        if (Singleton == null)
        {
            Singleton = this;
            _textConfig = new ConfigOperator();
        }
        else
        {
            throw new Exception();
        }
	}

    public string GetString(string key) {
        return _textConfig.GetStringValue(key);
    }

    public List<string[]> GetList(string fileName) {

        return _textConfig.ReadTextTable(ResourceManager.Singleton.LoadTextFile(fileName), new string[] { "\t", " " });
    }

    public void Write(string name,string value) {
        _textConfig.Write(name, value,string.Empty);
    }

    public static TextTable Singleton { get; private set; }

    public void AddTextMap(string fileName) {
        _textConfig.Read(ResourceManager.Singleton.LoadTextFile(fileName), false);
    }

    public void Clear() {
        _textConfig.Dispose();
    }
}
