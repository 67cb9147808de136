using System;
using UnityEngine;

/// <summary>
/// The cloud classes' log: plain messages only when CloudInitializing is in debug mode, warnings and
/// errors always.
/// </summary>
public static class CloudLog
{
	public static void Log(string message)
	{
		if (CloudInitializing.Instance != null && CloudInitializing.Instance.IsDebug)
		{
			Debug.Log(message);
		}
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError("[Cloud] " + message);
	}
}
