/*
 * Wraps one named remote bucket and sends count, query and delete requests for it over BestHTTP,
 * handing results to caller callbacks. The constructor reads connection settings from the
 * CloudInitializing singleton into HeadPars and picks a URL template by scope; CreateUrl fills
 * that template for each operation. Each request method builds a POST or DELETE, lets HeadLoader
 * set its headers, and sends it. The response handlers check the request state, parse the JSON,
 * invoke the callback, and report through CloudRequestState.OnSuccess or OnError. Exceptions
 * inside a handler are logged and routed to OnError.
 */
using UnityEngine;
using System.Text;
using BestHTTP;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CloudBucket
{
	/// <summary>
	/// Format template picked by Scope in the constructor and filled by CreateUrl; it is passed
	/// unformatted to each CloudObject made by CreateNewObj.
	/// </summary>
	protected string m_url = string.Empty;

	public HeadParameters HeadPars{get;set;}
	public string Name{get;protected set;}
	public CloudUser BelongUser{get;set;}
	public BucketScope Scope{get;protected set;}

	public CloudBucket(string name,BucketScope scope = BucketScope.Application)
	{
		// Connection settings are read from CloudInitializing once, here, and later requests use
		// these values.
		HeadPars = new HeadParameters()
		{ 
			AppId = CloudInitializing.Instance.AppID,
			Appkey = CloudInitializing.Instance.AppKey,
			Token = CloudInitializing.Instance.Token,
			ServerType = CloudInitializing.Instance.ServerType,
			Url=CloudInitializing.Instance.Url
		};
		Scope = scope;
		Name = name;
		switch(Scope)
		{
		case BucketScope.Application:
			m_url = "{0}/api/apps/{1}/buckets/{2}/{3}";
			break;
		case BucketScope.Group:
			m_url = "{0}/api/apps/{1}/groups/{2}/buckets/{3}/{4}";
			break;
		case BucketScope.User:
			m_url = "{0}/api/apps/{1}/users/me/buckets/{2}/{3}";
			break;
		}
	}

	/// <summary>
	/// Passes the matched count to the callback, or 0 when the request fails.
	/// </summary>
	public void Count(CloudQuery query,Action<int,CloudRequestState> callback = null)
	{

		if(query == null)
		{
			query = new CloudQuery();
		}
		string u = CreateUrl(BucketOpt.Query);
		JArray aggregations = new JArray();
		JObject oneJb = new JObject();
		oneJb.Add("type","COUNT");
		oneJb.Add("putAggregationInto","count_field");
		aggregations.Add(oneJb);

		JObject o = query.toJson();
		// Replaces any aggregations already in the query, so the only result is a single COUNT
		// stored under "count_field".
		o["bucketQuery"]["aggregations"] = aggregations;
		string queryStr = o.ToString();

		HTTPRequest request = new HTTPRequest(new Uri(u),HTTPMethods.Post,
			(HTTPRequest req,HTTPResponse resp) =>{
				try
				{
					CloudRequestState postState = new CloudRequestState(req,resp);
					if(postState.State == HTTPRequestStates.Finished && postState.ResponseSuccess)
					{
						if(callback != null) 
						{
							JObject obj = JObject.Parse(resp.DataAsText);
							// The server answer is expected to hold aggregations.count_field, the
							// name set above.
							callback(TypeExtend.ToInt(obj["aggregations"]["count_field"]),postState);
						}
					}else
					{
						if(callback != null) callback(0,postState);
					}
					// OnSuccess is reached after both the success and the failure branch; only an
					// exception leads to OnError.
					CloudRequestState.OnSuccess(req);
				}catch(Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			}
		);
		HeadLoader.Instance.SetQueryHead(request,HeadPars);

		request.RawData = Encoding.UTF8.GetBytes(queryStr);		
		request.Send();
	}

	public void Query<TData>(CloudQuery query,Action<List<TData>,List<CloudObject>,CloudRequestState> callback = null)
	{
		if(query == null)
		{
			query = new CloudQuery();
		}
		string u = CreateUrl(BucketOpt.Query);

		string queryStr = query.ToString();

		HTTPRequest request = new HTTPRequest(new Uri(u),HTTPMethods.Post,
			(HTTPRequest req,HTTPResponse resp) =>{
				try
				{
					CloudRequestState postState = new CloudRequestState(req,resp);
					if(postState.State == HTTPRequestStates.Finished && postState.ResponseSuccess)
					{
						List<CloudObject> retlist = null;
						JObject obj = null;
						try
						{
							obj = JObject.Parse(resp.DataAsText);
						}catch(Exception ex)
						{
							// Adds the raw response body to the error; the outer catch logs it,
							// calls OnError, and the callback is not called.
							throw new Exception(ex.Message + ",content="+resp.DataAsText);
						}
						retlist = new List<CloudObject>();
						// Each element of "results" becomes a CloudObject bound to this bucket.
						foreach (JObject jobj in obj["results"].Children<JObject>())
						{
							CloudObject o = CreateNewObj();
							o.LoadFromJson(jobj,this);
							retlist.Add(o);
						}
						if(callback != null) 
						{
							string tmp = obj["results"].ToString();
							// The same "results" array is also deserialized into TData, so the
							// callback gets two parallel views of one result set.
							callback(JsonConvert.DeserializeObject<List<TData>>(tmp),retlist,postState);
						}
						CloudRequestState.OnSuccess(req);
					}else
					{
						// On failure both lists are null and OnSuccess is not called.
						if(callback != null) callback(null,null,postState);
					}
				}catch(Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			}
		);
		HeadLoader.Instance.SetQueryHead(request, HeadPars);
		request.RawData = Encoding.UTF8.GetBytes(queryStr);		
		request.Send();
	}

	/// <summary>
	/// Works like Query&lt;TData&gt; but returns only the CloudObject list.
	/// </summary>
	public void Query(CloudQuery query,Action<List<CloudObject>,CloudRequestState> callback)
	{
		if(query == null)
		{
			query = new CloudQuery();
		}
		string u = CreateUrl(BucketOpt.Query);
		
		string queryStr = query.ToString();
		
		HTTPRequest request = new HTTPRequest(new Uri(u),HTTPMethods.Post,
			(HTTPRequest req,HTTPResponse resp) =>{
				try
				{
					CloudRequestState postState = new CloudRequestState(req,resp);
					if(postState.State == HTTPRequestStates.Finished && postState.ResponseSuccess)
					{
						List<CloudObject> retlist = null;
						JObject obj = null;
						try
						{
							obj = JObject.Parse(resp.DataAsText);
						}catch(Exception ex)
						{
							throw new Exception(ex.Message + ",content="+resp.DataAsText);
						}
						retlist = new List<CloudObject>();
						foreach (JObject jobj in obj["results"].Children<JObject>())
						{
							CloudObject o = CreateNewObj();
							o.LoadFromJson(jobj,this);
							retlist.Add(o);
						}
						if(callback != null) callback(retlist,postState);
						CloudRequestState.OnSuccess(req);
					}else
					{
						if(callback != null) callback(null,postState);
					}
				}catch(Exception ex)
				{
					CloudLog.LogError(ex);
					CloudRequestState.OnError(req);
				}
			}
		);
		HeadLoader.Instance.SetQueryHead(request, HeadPars);
		request.RawData = Encoding.UTF8.GetBytes(queryStr);		
		request.Send();
	}

	public void Delete(Action<CloudBucket,CloudRequestState> callback = null) 
	{
		string u = CreateUrl(BucketOpt.Delete);
		HTTPRequest request = new HTTPRequest(new Uri(u),HTTPMethods.Delete,
		                                      (HTTPRequest req,HTTPResponse resp) =>{
			try
			{
				CloudRequestState postState = new CloudRequestState(req,resp);
				
				// The callback runs whatever the status, so the caller must check postState to
				// learn whether the delete succeeded.
				if(callback != null) callback(this,postState);
				
				CloudRequestState.OnSuccess(req);
			}catch(Exception ex)
			{
				CloudLog.LogError(ex);
				CloudRequestState.OnError(req);
			}
		}
		);
		HeadLoader.Instance.SetQueryHead(request, HeadPars);
		request.Send();
	}
	/// <summary>
	/// With Kii, an Application bucket gets an empty last segment for Delete and "query" otherwise;
	/// a User bucket always gets "query". Example: Url U, AppId A, Name N gives
	/// "U/api/apps/A/buckets/N/query". ServerType is read from CloudInitializing here, not from
	/// HeadPars.
	/// </summary>
	string CreateUrl(BucketOpt opt)
	{
		if(CloudInitializing.Instance.ServerType == CloudServerType.Kii)
		{
			switch(Scope)
			{
			case BucketScope.Application:
				if(opt == BucketOpt.Delete)
				{
					return string.Format(m_url,HeadPars.Url,HeadPars.AppId,Name,string.Empty);
				}else
				{
					return string.Format(m_url,HeadPars.Url,HeadPars.AppId,Name,"query");
				}
			case BucketScope.User:
				return string.Format(m_url,HeadPars.Url,HeadPars.AppId,Name,"query");
			}
		}else
		{
			return string.Format(m_url,HeadPars.Url,HeadPars.AppId,Name,"query");
		}
		// Reached under Kii for any scope other than Application or User.
		return string.Empty;
	}

	public CloudObject CreateNewObj()
	{
		CloudObject o = new CloudObject(m_url,this);
		return o;
	}
}
