/// <summary>
/// What a cloud request needs to address the server: its base URL, the app id and key, and the
/// logged-in user's access token.
/// </summary>
public class HeadParameters
{
	public string AppId { get; set; }
	public string Appkey { get; set; }
	public string Token { get; set; }
	public string Url { get; set; }
	public CloudServerType ServerType { get; set; }

	/// <summary>
	/// The parameters as CloudInitializing holds them now (its token changes at each login).
	/// </summary>
	public static HeadParameters FromInitializing()
	{
		CloudInitializing init = CloudInitializing.Instance;
		return new HeadParameters()
		{
			AppId = init.AppID,
			Appkey = init.AppKey,
			Token = init.Token,
			ServerType = init.ServerType,
			Url = init.Url
		};
	}
}
