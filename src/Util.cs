/*
 * Static helpers shared across the game: instantiating objects and prefabs under a parent,
 * formatting times, rounding floats to ints, gating music and sound on the GlobalVars switches,
 * converting int arrays to and from delimited strings, loading config text, expanding localized
 * placeholders, a dialog that wipes server and local data, and analytics reward events. Two array
 * string formats live side by side: IntArrayToString and StringToIntArray use commas and return
 * null for empty input, while ParseStringToIntArray and ParseIntArrayToString take a separator and
 * use an empty array instead.
 */
using UnityEngine;
using System;
using System.Text;

public class Util
{
    public static GameObject CopyObject(GameObject copyObj, Transform parent)
	{
        // The copy keeps the source's local position and scale but under the new parent, so its
        // world placement can differ.
        GameObject newObj = (GameObject)GameObject.Instantiate(copyObj);
		newObj.transform.parent = parent;
		newObj.transform.localPosition = copyObj.transform.localPosition;
		newObj.transform.localScale = copyObj.transform.localScale;

		return newObj;
	}

	public static GameObject CreateObject(Transform parent, string name)
	{
		GameObject gameObj = new GameObject();
		gameObj.transform.parent = parent;
		gameObj.transform.localPosition = Vector3.zero;
		gameObj.transform.localScale = Vector3.one;
		gameObj.name = name;

		return gameObj;
	}

	public static GameObject LoadPrefab(string path, GameObject aimObj)
	{
		// Returns null when the prefab path does not load; otherwise the instance becomes aimObj's
		// sibling with aimObj's world position and local scale.
		GameObject newObj = LoadPrefabAtParent(path, aimObj.transform.parent);

		if (newObj == null)
		{
			return null;
		}

		newObj.transform.position = aimObj.transform.position;
		newObj.transform.localScale = aimObj.transform.localScale;

		return newObj;
	}

	public static GameObject LoadPrefabAtParent(string path, Transform parent)
	{
		GameObject loadObj = Resources.Load<GameObject>(path);

		if (loadObj == null)
		{
			return null;
		}

        // The instance keeps the prefab's name rather than Instantiate's "(Clone)" name, and is
        // reset to local origin and unit scale.
        GameObject newObj = (GameObject)GameObject.Instantiate(loadObj);
		newObj.name = loadObj.name;
		newObj.transform.parent = parent;
		newObj.transform.localPosition = Vector3.zero;
		newObj.transform.localScale = Vector3.one;

		return newObj;
	}

	public static GameObject LoadBuildingPrefab(int group, GameObject aimObj)
	{
		BuildingManager.BuildingGroupData groupData = SingletonClass<BuildingManager>.Singleton.BuildingGroups[group];
		int groupSelect = SingletonClass<BuildingManager>.Singleton.GroupSelect[group];
		
		GameObject mapObj = LoadBuildingPrefab(groupData.name, groupSelect, aimObj);
		return mapObj;
	}

	public static GameObject LoadBuildingPrefab(string name, int index, GameObject aimObj)
	{
		// Variants are numbered from 1: name "House" with index 0 loads "Map/Object/House1".
		string path = "Map/Object/" + name + (index + 1);
		GameObject newObj = LoadPrefab(path, aimObj);
		return newObj;
	}

    public static string GetTimeStrHMS(int sec)
    {
        // Example: 3725 gives 1 hour, 125 left, 2 minutes, 5 seconds, so "01:02:05"; negatives are
        // not clamped here.
        int hour = (int)sec / 3600;
        sec -= hour * 3600;
        int min = (int)sec / 60;
        sec -= min * 60;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", hour, min, sec);
    }

    public static string GetTimeStrMS(int sec)
    {
        if (sec < 0)
            sec = 0;
        // Minutes are not capped at 59: 3725 gives "62:05".
        int min = (int)sec / 60;
        sec -= min * 60;
        return string.Format("{0:D2}:{1:D2}", min, sec);
    }
    
    public static DateTime Now()
	{
		DateTime ret;
        // Dev mode on mobile uses the device clock; otherwise the server time held in GlobalVars.
        if (GameEnviroment.Instance != null && GameEnviroment.Instance.OpenDevModeOnMobile)
		{
			ret = System.DateTime.Now;
		}
		else
		{
			ret =  GlobalVars.ServerTime;
		}

		return ret;
	}

	public static int FloatToInt(float f)
	{
		// Truncates toward zero, then snaps outward when within 0.03 of the next integer: 2.98
		// gives 3, 2.5 gives 2, -1.99 gives -2, -1.5 gives -1.
		int ret = (int)f;
		if (f > 0f && (f - ret) > 0.97f)
		{
			ret += 1;
		}
		if (f < 0f && f - ret < -0.97f)
		{
			ret -= 1;
		}
		return ret;
	}

	public static Position VectorToPosition(Vector2 vec)
	{
		int x = Util.FloatToInt(vec.x);
		int y = Util.FloatToInt(vec.y);

		return new Position(x, y);
	}

	
    public static void PlayMusic(string name)
    {
        if (GlobalVars.UseMusic)
        {
            // Skips the call when the track is already playing, so repeated calls do not restart
            // it.
            if (!AudioController.IsPlaying(name))
                AudioController.PlayMusic(name);
        }
    }

    public static void PauseMusic()
    {
        if (GlobalVars.UseMusic)
            AudioController.PauseMusic(0f);
    }

    public static void ResumeMusic()
    {
        // Match music in either game mode, map music for every other flow.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge
            || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            PlayMusic("match");
        else
            PlayMusic("MapMusic");
    }

    public static void PlaySound(string name)
	{
        if (GlobalVars.UseSFX)
            AudioController.Play(name);
	}

    public static string IntArrayToString(int[] array)
    {
        if (array == null || array.Length == 0)
            return string.Empty;

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            sb.Append(array[i]);
            if (i != array.Length-1)
	            sb.Append(',');
		}

        return sb.ToString();
    }
	
    public static int[] StringToIntArray(string str)
    {
        // Empty input gives null, not an empty array; int.Parse throws on a blank piece such as
        // the one in "1,,2".
        if (string.IsNullOrEmpty(str))
            return null;

        string[] substr = str.Split(',');
		int[] arrayRet = new int[substr.Length];
        for (int i = 0; i < substr.Length; i++)
			arrayRet[i] = int.Parse(substr[i]);
		return arrayRet;
	}

    public static int[][] StringToIntArray2(string str)
    {
        if (string.IsNullOrEmpty(str))
            return null;

        // Rows split on '|' and values on ',': "1,2|3" gives {{1,2},{3}}, and rows may differ in
        // length.
        string[] line = str.Split('|');
        int[][] array = new int[line.Length][];
        for (int i = 0; i < line.Length; i++)
        {
            string[] substr = line[i].Split(',');
            array[i] = new int[substr.Length];
            for (int j = 0; j < substr.Length; j++)
                array[i][j] = int.Parse(substr[j]);
        }
        return array;
    }

    public static string LoadText(string fileName)
    {
        string text;
        // Lookup order: remote config while playing, then Resources "Config/", then a language
        // folder (Cn_Config, En_Config or LanguageStr + "_Config"); null if none loads.
        if (Application.isPlaying && CloudLoginManager.Instance.GetConfigString(fileName, out text))
            return text;

        TextAsset textRaw = null;
		
		if (textRaw == null)
		{
			textRaw = (TextAsset)Resources.Load("Config/" + fileName);
		}

        if (textRaw == null)
        {
            if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                textRaw = (TextAsset)Resources.Load("Cn_Config/" + fileName);
            }
            else if (GameEnviroment.Instance.CurLanguage == Language.English)
            {
                textRaw = (TextAsset)Resources.Load("En_Config/" + fileName);
            }
            else
            {
                textRaw = (TextAsset)Resources.Load(GameEnviroment.Instance.LanguageStr + "_Config/" + fileName);
            }
        }
        if (textRaw != null)
            return textRaw.text;
        else
            return null;
    }
	
	public static int[] ParseStringToIntArray(string str, string[] split)
	{
		int[] arrays = null;
		
		if (!string.IsNullOrEmpty(str))
		{
			string indexStr = str;
			string[] idStr;
			
			// Empty pieces are dropped, so "1||2" gives [1,2] and later values shift to lower
			// indices; null or empty input gives an empty array, never null.
			idStr = indexStr.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
			 
			arrays = new int[idStr.Length];
			
			for (int i = 0; i < idStr.Length; i++)
			{ 
				arrays[i] = System.Convert.ToInt32(idStr[i]);
			}
		}
		
		if (arrays == null)
			return new int[0];
		
		 return arrays;
	}

	public static string ParseIntArrayToString(int[] intArray, char split)
	{
		// A null array throws here; [3,0,5] with '|' gives "3|0|5", and an empty array gives an
		// empty string.
		if(intArray.Length == 0)
			return  string.Empty;
		
		StringBuilder sb = new System.Text.StringBuilder();
		
		for (int i = 0; i < intArray.Length - 1; i++)
		{
			sb.Append(intArray[i]).Append(split);
		}
		sb.Append(intArray[intArray.Length-1]);
	
		return sb.ToString();
	}
	/// <summary>
    /// 按索引比较两个整数数组，数组按请求长度补零后
    /// </summary>
	public static bool ArrayValueEqual(int[] a1, int[] a2, int i)
	{
		// Indexes outside an array read as 0: with [4] and [4,0], index 1 compares 0 with 0 and is
		// equal.
		int v1 = 0;
		int v2 = 0;
		if (i >= 0 && i < a1.Length)
		{
			v1 = a1[i];
		}
		if (i >= 0 && i < a2.Length)
		{
			v2 = a2[i];
		}
		
		return v1 == v2;
	}
	
	/// <summary>
	/// 两个数组按索引求和, 数组按最大长度补零后求和
	/// </summary>
	public static int[] ArrayAdd(int[] a1, int[] a2)
	{
		int[] ret;
		// The result always has the longer length and is a new array: [1,2] plus [3] gives [4,2].
		if (a1.Length > a2.Length)
		{
			ret = new int[a1.Length];
		}
		else 
		{
			ret = new int[a2.Length];
		}
		
		for (int i = 0; i < ret.Length; i++)
		{
			int v1 = 0;
			int v2 = 0;
			if (i < a1.Length)
			{
				v1 = a1[i];
			}
			if (i < a2.Length)
			{
				v2 = a2[i];
			}
			
			ret[i] = v1 + v2;
		}
		
		return ret;
	}

	/// <summary>
    /// 检索多语言文本，%xx%, 将xx替换为%xx%中的相同字符串
    /// </summary>
    /// <param name="key">多语言文本的键</param>
    /// <returns>替换完参数的字符串</returns>
    public static string GetLocalizeReplaceKey(string key)
    {
        string aimStr = Localization.Get(key); 
        int start = 0;
        int end = 0;

        // Each pass expands the first %key% pair and replaces every copy of that token, repeating
        // until no pair remains; a lone % ends the loop. Example: "Hi %user_name%" becomes "Hi "
        // plus the display name, and other keys are looked up in Localization.
        while (start != -1 && end != -1)
        {
            start = aimStr.IndexOf('%');
            if (start != -1)
            {
                end = aimStr.IndexOf('%', start + 1);
                if (end != -1)
                {
                    string strRep = aimStr.Substring(start, end - start + 1);//%1234%

                    string key1 = strRep.Substring(1, strRep.Length - 2);//1234
                    string rep_key2;
                    
                    if (key1 == "user_name")//从LocalUser中获取数据
                    {
                        rep_key2 = LocalUser.Current.DisplayName;
                    }
                    else if(key1 == "cat_name")
                    {
                        rep_key2 = LocalUser.Current.CatName;
                    }
                    else	//从多语言文本中获取数据
                    {
                        rep_key2 = Localization.Get(key1);
                    }

                    aimStr = aimStr.Replace(strRep, rep_key2);
                }
            }
        }

        return aimStr;
    }

    public static void ClearServerDataAlert()
    {
        // The first callback closes the login popup; the second clears the cloud user and, on
        // success, deletes all PlayerPrefs and quits after the notice.
        UIMessageBox.ShowConfirm("清除服务器和本地数据?", true,
            () =>
            {
                LoginState.Instance.ClosePopUpWindow(true, true);
            },
            () =>
            {
                CloudStore.Instance.CurrentUser.Clear(
                () =>
                {
                    UnityEngine.PlayerPrefs.DeleteAll();
                    UIMessageBox.Show("已清除服务器和本地数据，将重启游戏", false, () =>
                    {
                        UnityEngine.Application.Quit();
                    }, "UIMessageTitle");
                }, null);
            }, "取消", "删除", "UIMessageTitle");
    }

    public static void GAStatisticsRewards(GameRewards rewards, string type)
    {
        // Gold becomes a "Coins" source event and items use their ItemId name with underscores
        // removed; type fills both item type and id, and other reward types are not reported.
        for (int i = 0; i < rewards.Items.Count; i++)
        {
            switch (rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins",
                        rewards.Items[i].Value, type, type);
                    break;

                case GameRewardType.Item:
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, 
                        rewards.Items[i].ItemId.ToString().Replace("_", string.Empty), rewards.Items[i].Value, type, type);
                    break;
                default:
                    break;
            }
        }
    }
}
