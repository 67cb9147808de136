using System;

/// <summary>
/// Brings the social side into the cloud user after a social sign-in: the friends' public data is
/// read again, then the caller goes on.
/// </summary>
public static class CloudSocialLoginManager
{
	public static void ImportSocialDatas(Action callback)
	{
		if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && CloudStore.Instance != null)
		{
			CloudStore.Instance.SyncFriendsDatas();
		}
		if (callback != null)
		{
			callback();
		}
	}
}
