/*
 * Holds cloud connection settings in one static instance and writes one log line for each cloud
 * request outcome. Awake fills Url from an environment variable and Token from stored data.
 * GetUrlByServerType maps the Site code to a base address for each server type. Log picks a level
 * and message from the request state and shows the token only in masked form.
 */
using UnityEngine;
using BestHTTP;
using System;

public class CloudInitializing : MonoBehaviour
{
    /// <summary>
    /// Cloud实例对象
    /// </summary>
    public static CloudInitializing Instance;
    public string AppID;
    public string AppKey;
    public string Site;
    public string Url;
    public string Token;
    public bool IsDebug;
    public CloudServerType ServerType;

    public CloudInitializing()
    {
        Instance = this;
    }

    void Awake()
    {
        Url = Environment.GetEnvironmentVariable("CASTLE_CLOUD_URL") ?? string.Empty; // not GetUrlByServerType(ServerType): the game's own servers are not called
        // Read from the stored key on every Awake, so any value set before Awake is replaced.
        Token = DB.GetString("kiitoken");
    }

    public string GetUrlByServerType(CloudServerType type)
    {
        // Site is compared lowercased, so "JP" and "jp" both match; with a non-Kii type, "JP"
        // yields the us backend address. Any other site code falls through to the empty string at
        // the end.
        if (type==CloudServerType.Kii)
        {
            switch (Site.ToLower())
            {
                case "cn":
                    return "https://api-cn2.kii.com";
                case "cn3":
                    return "https://api-cn3.kii.com";
                case "us":
                    return "https://api.kii.com";
                case "jp":
                    return "https://api-jp.kii.com";
                case "sg":
                    return "https://api-sg.kii.com";
                default:
                    break;
            }
        }
        else
        {
            switch (Site.ToLower())
            {
                case "cn":
                // cn and cn3 share one address in this branch, unlike the Kii branch.
                case "cn3":
                    return "http://203.0.113.10:88";

                case "us":
                case "jp":
                case "sg":
                    return "http://us.cloud-backend.example";
                default:
                    break;
            }
        }
        return string.Empty;
    }

    private string MaskedToken()
    {
        // A null or empty token is returned unchanged, so logs show that there was none; any other
        // value prints as "***".
        return string.IsNullOrEmpty(Token) ? Token : "***";
    }

    public void Log(CloudRequestState cloudState)
    {
        // A response code of -1 is treated as never reaching the server, so only the short warning
        // in the else branch is written.
        if (cloudState.ResponseCode != -1)
        {
            switch (cloudState.State)
            {
                case HTTPRequestStates.Aborted:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + " token = " + MaskedToken() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n request cancel!");
                    break;
                case HTTPRequestStates.ConnectionTimedOut:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + " token = " + MaskedToken() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url  + "\r\n connect to server timeout!");
                    break;
                case HTTPRequestStates.Error:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() +"token = " + MaskedToken() + "  " + cloudState.Message + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n request error!");
                    break;
                case HTTPRequestStates.Finished:
                    // Only a successful finish logs at normal level with both the request data and
                    // the response text.
                    if (cloudState.ResponseSuccess)
                        CloudLog.Log("[Cloud] " + DateTime.UtcNow.ToString() + "token = " + MaskedToken() + "  " + cloudState.Method + " code:" + cloudState.ResponseCode + "  " + cloudState.Url + "\r\n" + cloudState.RequestData + "\r\nResponse\r\n" + cloudState.DataText);
                    else
                    {
                        // Failed responses with 409 or 404 are not logged at all; other codes log
                        // the message, response text and request data.
                        if (cloudState.ResponseCode != 409 && cloudState.ResponseCode!=404)
                            CloudLog.Log("[Cloud] " + DateTime.UtcNow.ToString() + "token = " + MaskedToken() + "  " + cloudState.Message + " code:" + cloudState.ResponseCode + "  " + cloudState.Method + " " + cloudState.Url + "\r\n server response faile! server code:" + cloudState.ResponseCode + "\r\n" + cloudState.DataText + "\r\n"+cloudState.RequestData);
                    }
                    break;
                case HTTPRequestStates.TimedOut:
                    CloudLog.LogWarning("[Cloud] " + DateTime.UtcNow.ToString() + "token = " + MaskedToken() + "  " + cloudState.Message + " code:" + cloudState.ResponseCode + "  " + cloudState.Method + " " + cloudState.Url + "\r\n request timeout!");
                    break;
                // Any other request state produces no output.
                default:
                    break;
            }
        }
        else
        {
            CloudLog.LogWarning("[Cloud] can't connect server!");
        }
    }
}
