using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The download half of CloudSyncManager: the server's values of the flagged LocalUser fields are
/// merged into LocalUser.Current (and DB, under the field's name) by each flag's DownloadMode.
/// </summary>
public partial class CloudSyncManager
{
	/// <summary>
	/// Runs a frame after SyncDataToClient, then merges every flagged key and calls its callback.
	/// A key the server does not hold yet leaves the local value as it is, so progress made before
	/// the first upload is not wiped by an empty server record.
	/// </summary>
	private IEnumerator _SyncDataToClient()
	{
		yield return null;
		foreach (string key in this.m_cloudSyncFlagMap.Keys)
		{
			CloudSyncFlag flag = this.m_cloudSyncFlagMap[key];
			try
			{
				if (flag.DownloadMode == CloudSyncMode.Customer)
				{
					if (this.m_customerSyncToClientMap.ContainsKey(flag.CloudKey))
					{
						this.m_customerSyncToClientMap[flag.CloudKey]();
					}
					else
					{
						Debug.LogError("[Sync]Key = " + flag.CloudKey + " not found!");
					}
				}
				else if (flag.DownloadMode != CloudSyncMode.UseClient && CloudLoginManager.Instance.CurrentUser.Has(key))
				{
					this.DownloadField(key, flag);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("[Sync]Key = " + flag.CloudKey + " " + e);
			}
		}
		if (this.m_LoadServerDataCallback != null)
		{
			Action callback = this.m_LoadServerDataCallback;
			this.m_LoadServerDataCallback = null;
			callback();
		}
	}

	/// <summary>
	/// The flagged fields are int, int[] and string (LocalUser has no other kind).
	/// </summary>
	private void DownloadField(string key, CloudSyncFlag flag)
	{
		CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
		object local = flag.Property.GetValue(LocalUser.Current);
		Type type = flag.Property.FieldType;
		if (type == typeof(int))
		{
			int value = this.Merge(flag.DownloadMode, Convert.ToInt32(local), user.Get<int>(key));
			flag.Property.SetValue(LocalUser.Current, value);
			DB.SetInt(flag.Property.Name, value);
		}
		else if (type == typeof(int[]))
		{
			int[] localValues = (local as int[]) ?? new int[0];
			string serverText = user.Get<string>(key);
			int size;
			if (!this.m_arraySizeMap.TryGetValue(key, out size))
			{
				size = Math.Max(localValues.Length, string.IsNullOrEmpty(serverText) ? 0 : serverText.Split(',', '|').Length);
			}
			int[] serverValues = StringHelper.TransStringToIntArray(serverText, size);
			// Index by index; entries past the registered size are dropped, as on upload.
			int[] merged = new int[size];
			for (int i = 0; i < size; i++)
			{
				int localValue = i < localValues.Length ? localValues[i] : 0;
				merged[i] = this.Merge(flag.DownloadMode, localValue, serverValues[i]);
			}
			flag.Property.SetValue(LocalUser.Current, merged);
			DB.SetIntArray(flag.Property.Name, merged);
		}
		else if (type == typeof(string))
		{
			// Text has no better or lower; only UseServer takes the server's.
			if (flag.DownloadMode == CloudSyncMode.UseServer)
			{
				string value = user.Get<string>(key);
				flag.Property.SetValue(LocalUser.Current, value);
				DB.SetString(flag.Property.Name, value);
			}
		}
	}

	/// <summary>
	/// UseServer takes the server's value, UseLower the lower one, UseBetter and Mix the higher one.
	/// </summary>
	private int Merge(CloudSyncMode mode, int local, int server)
	{
		switch (mode)
		{
		case CloudSyncMode.UseServer:
			return server;
		case CloudSyncMode.UseLower:
			return Math.Min(local, server);
		default:
			return Math.Max(local, server);
		}
	}
}
