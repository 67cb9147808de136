using System;
using System.Globalization;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A user of the cloud REST API: its fields as the server keeps them ("userID", "loginName",
/// "displayName" and the game's own keys), registered with POST .../users, logged in with POST
/// .../oauth2/token (which gives the access token) and then read with GET .../users/me, updated with
/// POST .../users/me and deleted with DELETE .../users/me.
/// </summary>
public class CloudUser
{
	/// <summary>
	/// Server clock minus the device clock, from the Date header of the last answer.
	/// </summary>
	private static TimeSpan s_serverTimeOffset = TimeSpan.Zero;

	protected JObject m_data = new JObject();

	public string Token { get; protected set; }
	public string Passward { get; set; }

	public string UserId
	{
		get { return Get<string>("userID"); }
	}

	public string Account
	{
		get { return Get<string>("loginName"); }
		set { this["loginName"] = value; }
	}

	public string DisplayName
	{
		get { return Get<string>("displayName"); }
		set { this["displayName"] = value; }
	}

	/// <summary>
	/// The device clock moved by the offset seen in the server's answers (the device clock until one
	/// came).
	/// </summary>
	public DateTime ServerTime
	{
		get { return DateTime.Now + s_serverTimeOffset; }
	}

	public object this[string key]
	{
		get { return CloudObject.GetField(m_data, key); }
		set { CloudObject.SetField(m_data, key, value); }
	}

	/// <summary>
	/// The field as T; default(T) when it is missing or does not convert.
	/// </summary>
	public T Get<T>(string key)
	{
		return CloudObject.GetField<T>(m_data, key);
	}

	public bool Has(string key)
	{
		JToken value;
		return m_data.TryGetValue(key, out value) && value.Type != JTokenType.Null;
	}

	/// <summary>
	/// Calls back with the HTTP code (201 made, 409 the login name is taken, -1 no answer).
	/// </summary>
	public void Register(Action<int, CloudRequestState> callback)
	{
		HeadParameters head = HeadParameters.FromInitializing();
		JObject body = FieldsToSend();
		body["password"] = Passward ?? string.Empty;
		Send(head, "users", HTTPMethods.Post, HeadLoader.Instance.SetRegisterHead, body, (resp, state) =>
			{
				if (state.ResponseSuccess)
				{
					m_data.Merge(JObject.Parse(resp.DataAsText));
					OnDataLoaded();
				}
				if (callback != null) callback(state.ResponseCode, state);
			});
	}

	/// <summary>
	/// Asks a token for Account and Passward, then reads the user's fields; calls back with this user,
	/// or with null and the failed request's state.
	/// </summary>
	public void Login(Action<CloudUser, CloudRequestState> callback)
	{
		HeadParameters head = HeadParameters.FromInitializing();
		JObject body = new JObject();
		body["grant_type"] = "password";
		body["username"] = Account ?? string.Empty;
		body["password"] = Passward ?? string.Empty;
		Send(head, "oauth2/token", HTTPMethods.Post, HeadLoader.Instance.SetLoginHead, body, (resp, state) =>
			{
				if (state.ResponseSuccess)
				{
					SetToken(JObject.Parse(resp.DataAsText).Value<string>("access_token"));
					LoadMe(callback);
				}
				else if (callback != null)
				{
					callback(null, state);
				}
			});
	}

	/// <summary>
	/// Reads the fields of the user the saved token belongs to.
	/// </summary>
	public void LoginWithToken(string token, Action<CloudUser, CloudRequestState> callback)
	{
		SetToken(token);
		LoadMe(callback);
	}

	/// <summary>
	/// Sends every field (409 when the login name is another user's).
	/// </summary>
	public void Update(Action<CloudUser, CloudRequestState> callback)
	{
		Send(UserHead(), "users/me", HTTPMethods.Post, HeadLoader.Instance.SetUpdateUserHead, FieldsToSend(), (resp, state) =>
			{
				if (callback != null) callback(this, state);
			});
	}

	/// <summary>
	/// Deletes the user on the server; on success its fields and token are dropped here too.
	/// </summary>
	public void Delete(Action<CloudRequestState> callback)
	{
		Send(UserHead(), "users/me", HTTPMethods.Delete, HeadLoader.Instance.SetDeleteHead, null, (resp, state) =>
			{
				if (state.ResponseSuccess)
				{
					m_data = new JObject();
					OnDataLoaded();
					SetToken(string.Empty);
				}
				if (callback != null) callback(state);
			});
	}

	private void LoadMe(Action<CloudUser, CloudRequestState> callback)
	{
		Send(UserHead(), "users/me", HTTPMethods.Get, HeadLoader.Instance.SetLoginTokenHead, null, (resp, state) =>
			{
				if (state.ResponseSuccess)
				{
					m_data = JObject.Parse(resp.DataAsText);
					OnDataLoaded();
				}
				if (callback != null) callback(state.ResponseSuccess ? this : null, state);
			});
	}

	/// <summary>
	/// Sends a request with the head set by setHead and the body (if any) as JSON; handle gets each answer with
	/// its state, the server's clock is noted from it, and an exception in handle is logged.
	/// </summary>
	private void Send(HeadParameters head, string path, HTTPMethods method, Action<HTTPRequest, HeadParameters> setHead,
		JObject body, Action<HTTPResponse, CloudRequestState> handle)
	{
		HTTPRequest request = new HTTPRequest(new Uri(AppUrl(head, path)), method,
			(HTTPRequest req, HTTPResponse resp) =>
			{
				try
				{
					CloudRequestState state = new CloudRequestState(req, resp);
					NoteServerTime(resp);
					handle(resp, state);
					CloudRequestState.OnSuccess(req);
				}
				catch (Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			});
		setHead(request, head);
		if (body != null)
		{
			request.RawData = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
		}
		request.Send();
	}

	protected virtual void SetToken(string token)
	{
		Token = token;
	}

	/// <summary>
	/// Called when the fields were replaced by the server's.
	/// </summary>
	protected virtual void OnDataLoaded()
	{
	}

	/// <summary>
	/// The fields sent to the server: all but the ones the server gives (the user id and number).
	/// </summary>
	protected virtual JObject FieldsToSend()
	{
		JObject fields = (JObject)m_data.DeepClone();
		fields.Remove("userID");
		fields.Remove("internalUserID");
		return fields;
	}

	private HeadParameters UserHead()
	{
		HeadParameters head = HeadParameters.FromInitializing();
		head.Token = Token;
		return head;
	}

	private static string AppUrl(HeadParameters head, string path)
	{
		return head.Url + "/api/apps/" + head.AppId + "/" + path;
	}

	private static void NoteServerTime(HTTPResponse resp)
	{
		if (resp == null)
		{
			return;
		}
		DateTime serverUtc;
		string date = resp.GetFirstHeaderValue("date");
		if (date != null && DateTime.TryParseExact(date, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out serverUtc))
		{
			s_serverTimeOffset = serverUtc - DateTime.UtcNow;
		}
	}
}
