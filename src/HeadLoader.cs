/*
 * Sets the cloud REST headers on BestHTTP requests, one setter for each kind of call. Every setter
 * goes through SetAppHead, so the app id and key always come first. Calls on user data go on
 * through SetUserHead, which adds the bearer token when one is present and a content type when one
 * is given. Registration, login and refresh call SetAppHead directly with a fixed content type, so
 * they never send the token.
 */
using BestHTTP;

/// <summary>
/// Puts the headers of the cloud REST API on a request: the app id and key on every request, the
/// user's access token once logged in, and the content type each kind of request carries.
/// </summary>
public class HeadLoader : IServerHead
{
	private static HeadLoader s_instance;

	/// <summary>
	/// s_instance is made on the first read and the same object is returned after that.
	/// </summary>
	public static IServerHead Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new HeadLoader();
			}
			return s_instance;
		}
	}

	private void SetAppHead(HTTPRequest request, HeadParameters head)
	{
		// A null app id or key is sent as an empty value, so both headers are still set.
		request.SetHeader("X-Kii-AppID", head.AppId ?? string.Empty);
		request.SetHeader("X-Kii-AppKey", head.Appkey ?? string.Empty);
	}

	private void SetUserHead(HTTPRequest request, HeadParameters head, string contentType)
	{
		SetAppHead(request, head);
		// A null or empty token adds no Authorization header, so before login these requests carry
		// only the app headers.
		if (!string.IsNullOrEmpty(head.Token))
		{
			request.SetHeader("Authorization", "Bearer " + head.Token);
		}
		// A null contentType leaves Content-Type unset; the login-token, delete and download
		// setters pass null.
		if (contentType != null)
		{
			request.SetHeader("Content-Type", contentType);
		}
	}

	public void SetRegisterHead(HTTPRequest request, HeadParameters head)
	{
		SetAppHead(request, head);
		request.SetHeader("Content-Type", "application/vnd.kii.RegistrationRequest+json");
	}

	public void SetLoginHead(HTTPRequest request, HeadParameters head)
	{
		SetAppHead(request, head);
		request.SetHeader("Content-Type", "application/json");
	}

	public void SetLoginTokenHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, null);
	}

	/// <summary>
	/// Like SetLoginHead, this sends no token even when head.Token is set.
	/// </summary>
	public void SetRefreshHead(HTTPRequest request, HeadParameters head)
	{
		SetAppHead(request, head);
		request.SetHeader("Content-Type", "application/json");
	}

	public void SetQueryHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "application/vnd.kii.QueryRequest+json");
	}

	public void SetUpdateUserHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "application/vnd.kii.UserUpdateRequest+json");
	}

	public void SetUpdateObjectHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "application/json");
	}

	public void SetDeleteHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, null);
	}

	public void SetServerEndPointHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "application/json");
	}

	public void SetDownLoadHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, null);
	}

	public void SetUploadLoadImgHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "image/jpeg");
	}

	public void SetUploadLoadTextHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "text/plain");
	}

	public void SetPublishHead(HTTPRequest request, HeadParameters head)
	{
		SetUserHead(request, head, "application/vnd.kii.ObjectBodyPublicationRequest+json");
	}
}
