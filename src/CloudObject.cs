using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// One object of a bucket: its fields by key, saved with POST .../objects (new) or PUT
/// .../objects/{id} (known), deleted with DELETE .../objects/{id}. Body is the file kept with the
/// object (an image in the head bucket).
/// </summary>
public class CloudObject
{
	/// <summary>
	/// The bucket's unformatted URL template; {3} becomes "objects" or "objects/{id}".
	/// </summary>
	private readonly string m_urlTemplate;
	private JObject m_data = new JObject();

	public CloudBucket Bucket { get; private set; }
	public string ObjectId { get; private set; }
	public ObjectBody Body { get; private set; }

	public CloudObject(string urlTemplate, CloudBucket bucket)
	{
		m_urlTemplate = urlTemplate;
		Bucket = bucket;
		Body = new ObjectBody(this);
	}

	public object this[string key]
	{
		get { return GetField(m_data, key); }
		set { SetField(m_data, key, value); }
	}

	public T Get<T>(string key)
	{
		return GetField<T>(m_data, key);
	}

	// A field of a cloud record: a plain value as itself, a nested one as its JSON; null when missing.
	internal static object GetField(JObject data, string key)
	{
		JToken value;
		if (!data.TryGetValue(key, out value))
		{
			return null;
		}
		JValue plain = value as JValue;
		return plain != null ? plain.Value : value;
	}

	internal static void SetField(JObject data, string key, object value)
	{
		data[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
	}

	// The field as T; default(T) when it is missing or does not convert.
	internal static T GetField<T>(JObject data, string key)
	{
		JToken value;
		if (data.TryGetValue(key, out value) && value.Type != JTokenType.Null)
		{
			try
			{
				return value.ToObject<T>();
			}
			catch (Exception)
			{
			}
		}
		return default(T);
	}

	public void LoadFromJson(JObject json, CloudBucket bucket)
	{
		Bucket = bucket;
		m_data = (JObject)json.DeepClone();
		ObjectId = json.Value<string>("_id");
	}

	public void Save(Action<CloudObject, CloudRequestState> callback = null)
	{
		bool isNew = string.IsNullOrEmpty(ObjectId);
		HTTPRequest request = new HTTPRequest(new Uri(ObjectUrl(string.Empty)), isNew ? HTTPMethods.Post : HTTPMethods.Put,
			(HTTPRequest req, HTTPResponse resp) =>
			{
				try
				{
					CloudRequestState state = new CloudRequestState(req, resp);
					if (state.ResponseSuccess && isNew)
					{
						JObject answer = JObject.Parse(resp.DataAsText);
						ObjectId = answer.Value<string>("objectID");
						m_data["_id"] = ObjectId;
					}
					if (callback != null) callback(this, state);
					CloudRequestState.OnSuccess(req);
				}
				catch (Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			});
		HeadLoader.Instance.SetUpdateObjectHead(request, Bucket.HeadPars);
		request.RawData = Encoding.UTF8.GetBytes(FieldsToSend().ToString(Formatting.None));
		request.Send();
	}

	public void Delete(Action<CloudObject, CloudRequestState> callback = null)
	{
		if (string.IsNullOrEmpty(ObjectId))
		{
			return;
		}
		HTTPRequest request = new HTTPRequest(new Uri(ObjectUrl(string.Empty)), HTTPMethods.Delete,
			(HTTPRequest req, HTTPResponse resp) =>
			{
				try
				{
					if (callback != null) callback(this, new CloudRequestState(req, resp));
					CloudRequestState.OnSuccess(req);
				}
				catch (Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			});
		HeadLoader.Instance.SetDeleteHead(request, Bucket.HeadPars);
		request.Send();
	}

	/// <summary>
	/// The object's own fields; the server's fields (_id, _owner, _created, ...) are not sent back.
	/// </summary>
	private JObject FieldsToSend()
	{
		JObject fields = new JObject();
		foreach (JProperty p in m_data.Properties())
		{
			if (!p.Name.StartsWith("_"))
			{
				fields.Add(p.Name, p.Value.DeepClone());
			}
		}
		return fields;
	}

	/// <summary>
	/// ".../objects" for a new object, ".../objects/{id}{suffix}" for a saved one.
	/// </summary>
	private string ObjectUrl(string suffix)
	{
		string path = string.IsNullOrEmpty(ObjectId) ? "objects" : "objects/" + Uri.EscapeDataString(ObjectId) + suffix;
		return string.Format(m_urlTemplate, Bucket.HeadPars.Url, Bucket.HeadPars.AppId, Bucket.Name, path);
	}

	/// <summary>
	/// The file kept with a saved object: uploaded with PUT .../body, made public with POST
	/// .../body/publish, whose answer holds the URL anyone can read it from.
	/// </summary>
	public class ObjectBody
	{
		private readonly CloudObject m_owner;

		public ObjectBody(CloudObject owner)
		{
			m_owner = owner;
		}

		public void UploadImgBody(byte[] bytes, Action<CloudObject, CloudRequestState> callback)
		{
			HTTPRequest request = new HTTPRequest(new Uri(m_owner.ObjectUrl("/body")), HTTPMethods.Put,
				(HTTPRequest req, HTTPResponse resp) =>
				{
					try
					{
						if (callback != null) callback(m_owner, new CloudRequestState(req, resp));
						CloudRequestState.OnSuccess(req);
					}
					catch (Exception ex)
					{
						CloudLog.LogError(ex);
						CloudRequestState.OnError(req);
					}
				});
			HeadLoader.Instance.SetUploadLoadImgHead(request, m_owner.Bucket.HeadPars);
			request.RawData = bytes;
			request.Send();
		}

		/// <summary>
		/// Calls back with the public URL; nothing is called back when publishing fails.
		/// </summary>
		public void Publish(Action<string> callback)
		{
			HTTPRequest request = new HTTPRequest(new Uri(m_owner.ObjectUrl("/body/publish")), HTTPMethods.Post,
				(HTTPRequest req, HTTPResponse resp) =>
				{
					try
					{
						CloudRequestState state = new CloudRequestState(req, resp);
						if (state.ResponseSuccess)
						{
							string url = JObject.Parse(resp.DataAsText).Value<string>("url");
							if (callback != null) callback(url);
						}
						CloudRequestState.OnSuccess(req);
					}
					catch (Exception ex)
					{
						CloudLog.LogError(ex);
						CloudRequestState.OnError(req);
					}
				});
			HeadLoader.Instance.SetPublishHead(request, m_owner.Bucket.HeadPars);
			request.RawData = Encoding.UTF8.GetBytes("{}");
			request.Send();
		}
	}
}
