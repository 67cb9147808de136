using System;
using System.Text;
using BestHTTP;

/// <summary>
/// How a cloud request ended, read from the finished request and its response: the request state,
/// the HTTP code (-1 when no answer came), whether the server accepted it, and the texts sent and
/// received for the log.
/// </summary>
public class CloudRequestState
{
	public HTTPRequestStates State { get; private set; }
	public int ResponseCode { get; private set; }
	public bool ResponseSuccess { get; private set; }
	public string Message { get; private set; }
	public string Method { get; private set; }
	public string Url { get; private set; }
	public string RequestData { get; private set; }
	public string DataText { get; private set; }

	public CloudRequestState(HTTPRequest req, HTTPResponse resp)
	{
		State = req.State;
		Method = req.MethodType.ToString();
		Url = req.Uri == null ? string.Empty : req.Uri.ToString();
		RequestData = req.RawData == null ? string.Empty : Encoding.UTF8.GetString(req.RawData);
		if (resp != null)
		{
			ResponseCode = resp.StatusCode;
			ResponseSuccess = resp.IsSuccess;
			Message = resp.Message;
			DataText = resp.DataAsText ?? string.Empty;
		}
		else
		{
			ResponseCode = -1;
			ResponseSuccess = false;
			Message = req.Exception == null ? req.State.ToString() : req.Exception.Message;
			DataText = string.Empty;
		}
	}

	/// <summary>
	/// Reports a request whose answer was handled.
	/// </summary>
	public static void OnSuccess(HTTPRequest req)
	{
		Report(req);
	}

	/// <summary>
	/// Reports a request whose answer could not be handled.
	/// </summary>
	public static void OnError(HTTPRequest req)
	{
		CloudLog.LogWarning("[Cloud] could not handle the answer of " + req.MethodType + " " + req.Uri);
		Report(req);
	}

	private static void Report(HTTPRequest req)
	{
		if (CloudInitializing.Instance != null)
		{
			CloudInitializing.Instance.Log(new CloudRequestState(req, req.Response));
		}
	}
}
