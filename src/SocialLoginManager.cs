using System;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The social (Facebook) sign-in as the login and setting windows see it: whether a sign-in was kept
/// (the saved social token), the platform's user id, and the state of a sign-in under way, which
/// Update passes on to the login progress window. Signing in goes through the Facebook SDK; while
/// the SDK is not initialized (it never is here) every attempt fails and nobody is signed in.
/// </summary>
public class SocialLoginManager
{
	private SocialLoginState m_shownState = SocialLoginState.UnLogin;

	public static SocialLoginManager Instance { get; private set; }

	public static void Init()
	{
		if (Instance == null)
		{
			Instance = new SocialLoginManager();
		}
	}

	public SocialLoginState CurrentLoginState { get; private set; }

	/// <summary>
	/// Whether a sign-in was kept from before (its token is saved).
	/// </summary>
	public bool HasLogined()
	{
		return !string.IsNullOrEmpty(DB.GetString("SocialToken"));
	}

	/// <summary>
	/// The signed-in player's id on the platform; empty while nobody is signed in.
	/// </summary>
	public string GetSocialLoginID()
	{
		return string.Empty;
	}

	/// <summary>
	/// Starts a sign-in; with the SDK not initialized it fails at once and onError is called.
	/// </summary>
	public void Login(Action onSuccess = null, Action onError = null)
	{
		CurrentLoginState = SocialLoginState.LoginingToSDK;
		if (!FB.IsInitialized)
		{
			Debug.Log("[social] Facebook SDK is not initialized, sign-in failed");
			CurrentLoginState = SocialLoginState.Failed;
			if (onError != null)
			{
				onError();
			}
		}
	}

	/// <summary>
	/// Drops a sign-in that gave no usable id.
	/// </summary>
	public void CancelSDKLogin()
	{
		DB.DeleteKey("SocialToken");
		CurrentLoginState = SocialLoginState.UnLogin;
	}

	public void LogOut()
	{
		CancelSDKLogin();
		Debug.Log("[social] logged out");
	}

	/// <summary>
	/// Shows each change of the sign-in state in the login progress window, made at the first change.
	/// </summary>
	public void Update()
	{
		if (CurrentLoginState != m_shownState)
		{
			m_shownState = CurrentLoginState;
			UIWindowManager.Singleton.GetUIWindow<UISocialLoginConnect>();
			UISocialLoginConnect.RefreshLoginingState();
		}
	}

	/// <summary>
	/// The SDK keeps no session of its own here, so leaving and coming back changes nothing.
	/// </summary>
	public void OnPause()
	{
	}

	public void OnResume()
	{
	}
}
