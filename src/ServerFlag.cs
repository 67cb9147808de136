/*
 * Keeps server-sent flags as string pairs, stored in DB as "key,value" items joined by '|', and
 * answers lookups on them. LoadServerFlag replaces the stored string and rebuilds the dictionary.
 * Only the first instance created loads the flags and becomes Instance; later instances load
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ServerFlag
{
    public static ServerFlag Instance;
    /// <summary>
    /// Set once the saved data is loaded: the cap config is to be refreshed from the server.
    /// </summary>
    public static bool NeedRefreshCapConfig;
    Dictionary<string, string> m_serverExtend = new Dictionary<string, string>();

    public ServerFlag()
    {
        if (Instance == null)
        {
            LoadServerExtend();
            Instance = this;
        }
    }

    private void LoadServerExtend()
    {
        m_serverExtend.Clear();
        string serverExtend = DB.GetString("ServerExtend");
        if (!String.IsNullOrEmpty(serverExtend))
        {
            string[] serverExtendItem = serverExtend.Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in serverExtendItem)
            {
                // An item without a comma, or with a repeated key, throws and is skipped, so the
                // first value of a key wins; any text after a second comma is dropped.
                try
                {
                    string[] keyValue = item.Split(new char[] {','});
                    m_serverExtend.Add(keyValue[0], keyValue[1]);
                }
                catch
                {
                }
            }
        }
    }

    public void LoadServerFlag(string serverdata)
    {
        DB.SetString("ServerExtend", serverdata);
        LoadServerExtend();
    }

    public int GetIntFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            // A missing key gives 0, but a non-numeric value makes Convert.ToInt32 throw.
            return Convert.ToInt32(m_serverExtend[key]);
        }

        return 0;
    }

    public bool ContainsKey(string key)
    {
        return m_serverExtend.ContainsKey(key);
    }

    public string GetStringFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            return m_serverExtend[key];
        }

        return string.Empty;
    }

    public void Dump()
    {
    }
}
