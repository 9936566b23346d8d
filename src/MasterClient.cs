/*
 * Talks to a master server over HTTP. Each public method is a coroutine that serializes a request
 * object to JSON with Json.NET and POSTs it to the base URL plus an endpoint name. It then waits
 * for the reply. On a network or HTTP error it passes the error text to the error callback and
 * stops. Otherwise it deserializes the body into the matching response type and hands it to the
 * success callback. Nothing is sent until the returned enumerator is advanced, typically through
 * StartCoroutine.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class MasterClient
{
    /// <summary>
    /// Read once at type initialization from the MASTER_URL environment variable, otherwise a
    /// built-in default. The value must end with a slash because endpoint names are appended
    /// directly, e.g. base + "register".
    /// </summary>
    static readonly string MasterUrl = Environment.GetEnvironmentVariable("MASTER_URL") ?? "http://203.0.113.10:8856/";

    UnityWebRequest MakeRequest(string url, string json)
    {
        // Builds a POST with a raw UTF-8 JSON body and a buffered download. The caller owns the
        // request and disposes it through using.
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        byte[] body = new UTF8Encoding().GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(body);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        return request;
    }

    public IEnumerator Register(string name, Action<MasterReqResp.RespRegister> success, Action<string> error)
    {
        var request = new MasterReqResp.ReqRegister()
        {
            UserName = name
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "register", json))
        {
            // Yielding the async operation suspends the coroutine until the request completes.
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // Callbacks are null-checked, so a null callback is simply skipped, and yield
                // break keeps the success path from running after an error.
                error?.Invoke(www.error);
                yield break;
            }
            // Deserialization exceptions are not caught here and propagate out of the coroutine.
            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespRegister>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator GetUserStatus(long userId, Action<MasterReqResp.RespUserStatus> success, Action<string> error = null)
    {
        var request = new MasterReqResp.ReqUserStatus()
        {
            UserId = userId
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "userstatus", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            // Only this endpoint checks the body: an empty reply, or one not starting with '{'
            // such as plain text, is reported as "empty" instead of being deserialized.
            if (string.IsNullOrEmpty(www.downloadHandler.text) || www.downloadHandler.text[0] != '{')
            {
                error?.Invoke("empty");
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespUserStatus>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator GetLeaderboard(int page, int count, Action<MasterReqResp.RespLeaderboard> success, Action<string> error = null)
    {
        var request = new MasterReqResp.ReqLeaderboard()
        {
            Page = page,
            Count = count
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "leaderboard", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespLeaderboard>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator FindServer(long userId, string userKey, string version, bool doubleUnits,
        Game.GameMode mode, Action<MasterReqResp.RespServer> success, Action<string> error)
    {
        var request = new MasterReqResp.ReqServer()
        {
            UserId = userId,
            UserKey = userKey,
            DoubleUnits = doubleUnits,
            ServerVersion = version,
            GameMode = (byte)mode
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "server", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespServer>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator GetMessages(SystemLanguage lang, Action<MasterReqResp.RespMessages> success, Action<string> error)
    {
        var request = new MasterReqResp.ReqMessages()
        {
            Lang = (int)lang
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "messages", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespMessages>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator SkinInfo(long userId, long skinId, MasterReqResp.ReqSkinCommand command, Action<MasterReqResp.RespSkinInfo> success, Action<string> error = null)
    {
        var request = new MasterReqResp.ReqSkinInfo()
        {
            UserId = userId,
            SkinId = skinId,
            Command = command
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "skininfo", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespSkinInfo>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }

    public IEnumerator Restore(string restoreKey, Action<MasterReqResp.RespRestore> success, Action<string> error)
    {
        var request = new MasterReqResp.ReqRestore()
        {
            RestoreKey = restoreKey
        };

        var json = JsonConvert.SerializeObject(request);

        using (UnityWebRequest www = MakeRequest(MasterUrl + "restore", json))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                error?.Invoke(www.error);
                yield break;
            }

            var resp = JsonConvert.DeserializeObject<MasterReqResp.RespRestore>(www.downloadHandler.text);
            success?.Invoke(resp);
        }
    }
}
