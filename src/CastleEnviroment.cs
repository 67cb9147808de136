/*
 * Keeps one scene-wide instance of environment switches, and forces low-performance mode on OpenGL
 * ES 2.0 devices or on shader levels below 30. It also passes ad lifecycle notifications, keyed by
 * a type string, to the Android ads adapter, and logs an analytics event when the player returns
 * through a notification.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CastleEnviroment : MonoBehaviour
{
	public static CastleEnviroment Instance;

	public bool SkipNewPlayer;

	public bool ExperimentalEffect;

	public bool LowPerformance;

	public bool HighPerformance;

	public bool MemoryMissionErrorNoFix;

	/// <summary>
	/// Publishes the instance, then checks the graphics device. It only ever sets LowPerformance to
	/// true, so a value already true from the Inspector stays true.
	/// </summary>
	private void Awake()
	{
		CastleEnviroment.Instance = this;
		Debug.Log("graphicsDeviceType = " + SystemInfo.graphicsDeviceType.ToString());
		Debug.Log("graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel);
		if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLES2)
		{
			Debug.Log("graphics opengl es 2.0, set low performance");
			this.LowPerformance = true;
		}
		if (SystemInfo.graphicsShaderLevel < 30)
		{
			Debug.Log("shader level < 30, set low performance");
			this.LowPerformance = true;
		}
	}

	public void BackToGameFromNotification(string param)
	{
		if (GameEnviroment.Instance.EnableGA)
		{
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Notification:BackToGame");
		}
	}

	/// <summary>
	/// Every ad handler here casts GlobalVars.Ads to AndroidAdapter, so the cast throws if another
	/// adapter type is installed. An unrecognised type string only logs, or does nothing in
	/// OnAdClicked.
	/// </summary>
	public void OnAdShow(string type)
	{
		if (type == "interstitial")
		{
			((AndroidAdapter)GlobalVars.Ads).OnInsertAdShow();
		}
		if (type == "video")
		{
			((AndroidAdapter)GlobalVars.Ads).OnVideoAdShow();
		}
		Debug.Log("OnShowAd " + type);
	}

	public void OnAdClicked(string type)
	{
		if (type == "interstitial")
		{
			((AndroidAdapter)GlobalVars.Ads).OnInsertAdClicked();
		}
		if (type == "video")
		{
			((AndroidAdapter)GlobalVars.Ads).OnVideoAdClicked();
		}
	}

	public void OnAdRewarded(string type)
	{
		if (type == "video")
		{
			((AndroidAdapter)GlobalVars.Ads).OnVideoAdRewarded();
		}
		Debug.Log("OnAdRewarded " + type);
	}

	public void OnAdLoadSucceeded(string type)
	{
		if (type == "video")
		{
			((AndroidAdapter)GlobalVars.Ads).OnAdLoadSucceeded();
		}
		Debug.Log("OnAdLoadSucceeded " + type);
	}

	public void OnAdClosed(string type)
	{
		// Both ad types share one close handler on the adapter.
		if (type == "interstitial" || type == "video")
		{
			((AndroidAdapter)GlobalVars.Ads).OnAdClosed();
		}
		Debug.Log("OnAdClosed " + type);
	}
}
