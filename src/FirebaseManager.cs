/*
 * Connects a Unity game to a remote backend over HTTP. One persistent component signs a user in by
 * turning a custom token from a configured function URL into an ID token. It then keeps that token
 * fresh with a coroutine that schedules its own next run. The stored userID and IdToken are shared
 * by the profile, score and leaderboard routines, which build database REST URLs with the token as
 * the auth parameter. Those entry points, and the rank-score one, report failure at once until
 * sign-in has finished. Every request runs as a coroutine and answers through a callback, so
 * callers must wait for Init's callback before other calls can succeed.
 */
using MiniJSON;
using Protection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Random = System.Random;

/// <summary>
/// Singleton component; every request it makes is a coroutine started on it, so disabling or
/// destroying its GameObject stops pending requests and the token refresh.
/// </summary>
public class FirebaseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject, so this always points at
    /// the surviving component.
    /// </summary>
    static FirebaseManager instance;

    public delegate void OnLoginFinish(bool success);
    public OnLoginFinish loginFinishDelegate;

    public delegate void OnConnection(bool connected);
    public OnConnection connectionDelegate;

    #region Serialized Variables
    /// <summary>
    /// Appended as the key query parameter to both Google token endpoints used below.
    /// </summary>
    [SerializeField] string apiKey;

    [Header("Server URLs")]
    [SerializeField] string databaseURL;
    /// <summary>
    /// Concatenated with the encoded object name and then "?alt=media" or "?alt=meta", so it must
    /// end exactly where object names begin.
    /// </summary>
    [SerializeField] string storageURL;

    [Header("Function URLs")]
    [SerializeField] string accessTokenURL;
    /// <summary>
    /// Its response body must be text that DateTime.Parse accepts.
    /// </summary>
    [SerializeField] string serverTimeURL;
    [SerializeField] string getRankScoresURL;
    [SerializeField] string getUserScoreURL;
    #endregion

    #region Public Properties
    public static FirebaseManager Instance
    {
        get
        {
            return instance;
        }
    }

    public ConnectionMode ConnectionMode
    {
        get
        {
            return connectionMode;
        }
    }

    /// <summary>
    /// Undefined until Init stores the caller's mode.
    /// </summary>
    ConnectionMode connectionMode = ConnectionMode.Undefined;

    public bool IsInitialised
    {
        get
        {
            return initialised;
        }
    }

    public string UserID
    {
        get
        {
            return userID;
        }
    }
    #endregion

    #region Private Fields
    string userID;
    /// <summary>
    /// Replaced on sign-in and on each successful refresh; routines read it when they build their
    /// URL, so a request built before a refresh still carries the old token.
    /// </summary>
    string IdToken;

    /// <summary>
    /// Set false in Awake and true only after the verifyCustomToken exchange succeeds; nothing here
    /// sets it back, so a forced Init that then fails leaves it true.
    /// </summary>
    bool initialised;
    /// <summary>
    /// Holds the refresh enumerator that is currently scheduled, so a new sign-in can stop it.
    /// </summary>
    IEnumerator RefreshTokenRoutine;
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// The first instance survives scene loads; a duplicate removes its whole GameObject at once
    /// rather than at the end of the frame.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
            initialised = false;
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Codes not listed, including those from requests that got no HTTP response, fall to the
    /// default message, which includes the number.
    /// </summary>
    private void LogError(long code)
    {
        switch (code)
        {
            case 400:
                Debug.LogError("FirebaseManager -> Bad Request!"); break;
            case 401:
                Debug.LogError("FirebaseManager -> Unauthorized request!"); break;
            case 403:
                Debug.LogError("FirebaseManager -> Forbidden request!"); break;
            case 404:
                Debug.LogError("FirebaseManager -> Content not Found!"); break;
            case 500:
                Debug.LogError("FirebaseManager -> Internal Server Error!"); break;
            case 503:
                Debug.LogError("FirebaseManager -> Service Unavailable!"); break;
            default:
                Debug.LogError("FirebaseManager -> Unknow error! code:" + code); break;
        }
    }

    /// <summary>
    /// Two-step sign-in: a GET to the token function returns a custom token for the given ID. That
    /// token is POSTed to verifyCustomToken, and on a 200 response the ID token is stored and a
    /// refresh is scheduled. success is called exactly once on each path.
    /// </summary>
    private IEnumerator AuthenticateWithUniqueID(string userID, Action<bool> success)
    {
        string url = accessTokenURL + "?uid=" + userID;

        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            var postreq = new UnityWebRequest("https://www.googleapis.com/identitytoolkit/v3/relyingparty/verifyCustomToken?key=" + apiKey, "POST");
            // The custom token is placed into the JSON body exactly as received, so the body is
            // valid JSON only if that text has no quote or backslash characters.
            byte[] bodyRaw = new UTF8Encoding().GetBytes("{\"token\": \"" + request.downloadHandler.text + "\",\"returnSecureToken\":true}");
            postreq.uploadHandler = new UploadHandlerRaw(bodyRaw);
            postreq.downloadHandler = new DownloadHandlerBuffer();
            postreq.SetRequestHeader("Content-Type", "application/json");

            // The clock is read before sending, so the expiry is counted from when the request
            // left. For example, a request sent at 10.0 s with expiresIn "3600" schedules the
            // refresh for 3610.0 s.
            var time = Time.realtimeSinceStartup;
            yield return postreq.SendWebRequest();

            if (!postreq.isNetworkError && postreq.responseCode == 200)
            {
                var dict = MiniJSON.Json.Deserialize(postreq.downloadHandler.text) as Dictionary<string, object>;
                IdToken = dict["idToken"] as string;

                // Stops the routine stored by an earlier sign-in (or by its latest refresh) before
                // replacing it with one for the new token.
                if (RefreshTokenRoutine != null)
                    StopCoroutine(RefreshTokenRoutine);

                RefreshTokenRoutine = RefreshToken(dict["refreshToken"] as string, time + float.Parse(dict["expiresIn"] as string));
                StartCoroutine(RefreshTokenRoutine);

                // initialised is set before success runs, so the callback can call LoadProfile or
                // the other gated methods straight away.
                initialised = true;
                success(true);
            }
            else
            {
                LogError(postreq.responseCode);
                success(false);
            }
        }
        else
        {
            LogError(request.responseCode);
            success(false);
        }
    }

    /// <summary>
    /// Waits until the given realtimeSinceStartup value, then exchanges the refresh token for a new
    /// ID token, and in both outcomes schedules another copy of itself.
    /// </summary>
    IEnumerator RefreshToken(string refToken, float time)
    {
        // realtimeSinceStartup keeps advancing when Time.timeScale is 0, so pausing the game does
        // not delay the refresh; the loop checks once per frame.
        while (time > Time.realtimeSinceStartup)
        {
            yield return new WaitForEndOfFrame();
        }

        var postreq = new UnityWebRequest("https://securetoken.googleapis.com/v1/token?key=" + apiKey, "POST");
        byte[] bodyRaw = new UTF8Encoding().GetBytes("grant_type=refresh_token&refresh_token=" + refToken);
        postreq.uploadHandler = new UploadHandlerRaw(bodyRaw);
        postreq.downloadHandler = new DownloadHandlerBuffer();
        postreq.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

        // Re-read just before sending so that both the success and the retry schedules are counted
        // from this attempt.
        time = Time.realtimeSinceStartup;
        yield return postreq.SendWebRequest();

        if (!postreq.isNetworkError && postreq.responseCode == 200)
        {
            var dict = MiniJSON.Json.Deserialize(postreq.downloadHandler.text) as Dictionary<string, object>;
            IdToken = dict["id_token"] as string;

            // Each successful refresh schedules the next one from the new expiry, stored so a
            // later sign-in stops it. This endpoint uses snake_case keys (id_token, refresh_token,
            // expires_in), unlike the camelCase keys from verifyCustomToken.
            RefreshTokenRoutine = RefreshToken(dict["refresh_token"] as string, time + float.Parse(dict["expires_in"] as string));
            StartCoroutine(RefreshTokenRoutine);
        }
        else
        {
            LogError(postreq.responseCode);
            // On failure the old refresh token is kept and tried again one second after this
            // attempt started, stored as above. This repeats for as long as the refresh keeps
            // failing.
            RefreshTokenRoutine = RefreshToken(refToken, time + 1f);
            StartCoroutine(RefreshTokenRoutine);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Once signed in, repeat calls are ignored unless force is true, and in that case success is
    /// never invoked, so a caller waiting on it should check IsInitialised first.
    /// </summary>
    public void Init(ConnectionMode mode, string uID, Action<bool> success, bool force = false)
    {
        if (initialised && !force)
            return;

        // Stored before the sign-in result is known, so they hold the new values even if the
        // sign-in then fails.
        userID = uID;
        connectionMode = mode;

        StartCoroutine(AuthenticateWithUniqueID(userID, success));
    }
    #endregion

    #region Server Time
    /// <summary>
    /// Needs no sign-in. A body that DateTime.Parse cannot read throws inside the coroutine, which
    /// ends it without calling result.
    /// </summary>
    IEnumerator GetServerTimeRoutine(Action<TimeResult> result)
    {
        var request = UnityWebRequest.Get(serverTimeURL);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            result(new TimeResult { success = true, time = DateTime.Parse(request.downloadHandler.text) });
        }
        else
        {
            LogError(request.responseCode);
            result(new TimeResult { success = false });
        }
    }

    public void GetServerTime(Action<TimeResult> result)
    {
        StartCoroutine(GetServerTimeRoutine(result));
    }
    #endregion

    #region Save Load Profile
    /// <summary>
    /// Reads the Users/&lt;UserID&gt; node. A user with no stored data still gets a 200 with a JSON
    /// null body, which is passed on as is.
    /// </summary>
    IEnumerator GetProfile(Action<bool> success)
    {
        string url = databaseURL + "Users/" + UserID + "/.json?auth=" + IdToken;

        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            ProtectedPlayerPrefs.FromJson(request.downloadHandler.text);
            success(true);
        }
        else
        {
            LogError(request.responseCode);
            success(false);
        }
    }

    public void LoadProfile(Action<bool> success)
    {
        if (initialised)
        {
            StartCoroutine(GetProfile(success));
        }
        else
        {
            success(false);
        }
    }

    /// <summary>
    /// PUT replaces the whole Users/&lt;UserID&gt; node with the given JSON rather than merging
    /// fields into it.
    /// </summary>
    IEnumerator SetProfile(string json, Action<bool> success)
    {
        string url = databaseURL + "Users/" + UserID + "/.json?auth=" + IdToken;

        var request = UnityWebRequest.Put(url, json);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            success(true);
        }
        else
        {
            LogError(request.responseCode);
            success(false);
        }
    }

    public void SaveProfile(Action<bool> success)
    {
        if (initialised)
        {
            StartCoroutine(SetProfile(ProtectedPlayerPrefs.ToJson(false), success));
        }
        else
        {
            success(false);
        }
    }

    /// <summary>
    /// Removes the entire Users/&lt;UserID&gt; node.
    /// </summary>
    IEnumerator DeleteProfileRoutine(Action<bool> success)
    {
        string url = databaseURL + "Users/" + UserID + "/.json?auth=" + IdToken;

        var request = UnityWebRequest.Delete(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            success(true);
        }
        else
        {
            LogError(request.responseCode);
            success(false);
        }
    }

    public void DeleteProfile(Action<bool> success)
    {
        if (initialised)
        {
            StartCoroutine(DeleteProfileRoutine(success));
        }
        else
        {
            success(false);
        }
    }
    #endregion

    /// <summary>
    /// Writes the entry under &lt;LeaderboardID&gt;/&lt;uid&gt;. The score is floored first, so
    /// 1234.9 is stored as 1234, and the alias is read from Profile.Instance when the entry is
    /// built.
    /// </summary>
    IEnumerator UpdateUserScoreRoutine(string LeaderboardID, string uid, float score, Action<LeaderboardEntry> result)
    {
        string url = databaseURL + LeaderboardID + "/" + uid + "/.json?auth=" + IdToken;
        var entry = new LeaderboardEntry(uid, Mathf.Floor(score), Profile.Instance.playerAlias);

        var request = UnityWebRequest.Put(url, entry.ToJson());
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            // The callback gets the same entry that was sent, so it sees the floored score.
            result(entry);
        }
        else
        {
            LogError(request.responseCode);
            result(null);
        }
    }

    /// <summary>
    /// A null uid means the signed-in user's own ID.
    /// </summary>
    public void UpdateUserScore(string LeaderboardID, float score, Action<LeaderboardEntry> result, string uid = null)
    {
        if (initialised)
        {
            StartCoroutine(UpdateUserScoreRoutine(LeaderboardID, uid != null ? uid : UserID, score, result));
        }
        else
        {
            result(null);
        }
    }

    /// <summary>
    /// The bool tells whether the request succeeded; a true with a null entry means the node holds
    /// no object, for example the JSON null returned for a user who never posted a score.
    /// </summary>
    IEnumerator GetUserScoreRoutine(string LeaderboardID, string uid, Action<KeyValuePair<bool, LeaderboardEntry>> result)
    {
        string url = databaseURL + LeaderboardID + "/" + uid + "/.json?auth=" + IdToken;

        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            var dic = MiniJSON.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
            if (dic != null)
            {
                result(new KeyValuePair<bool, LeaderboardEntry>(true, new LeaderboardEntry(uid, dic)));
            }
            else
            {
                result(new KeyValuePair<bool, LeaderboardEntry>(true, null));
            }
        }
        else
        {
            LogError(request.responseCode);
            result(new KeyValuePair<bool, LeaderboardEntry>(false, null));
        }
    }

    public void GetUserScore(string LeaderboardID, Action<KeyValuePair<bool, LeaderboardEntry>> result, string uid = null)
    {
        if (initialised)
        {
            StartCoroutine(GetUserScoreRoutine(LeaderboardID, uid != null ? uid : UserID, result));
        }
        else
        {
            result(new KeyValuePair<bool, LeaderboardEntry>(false, null));
        }
    }

    #region Leaderboard
    /// <summary>
    /// orderBy score with limitToLast returns the count highest-scoring children, but as a JSON
    /// object whose order is not kept after parsing, so they are sorted here.
    /// </summary>
    IEnumerator GetLeaderboardRoutine(string LeaderboardID, int count, Action<List<LeaderboardEntry>> result)
    {
        string url = databaseURL + LeaderboardID + "/.json?orderBy=\"score\"&limitToLast=" + count + "&auth=" + IdToken;

        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            var list = new List<LeaderboardEntry>();
            var dic = MiniJSON.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
            if (dic != null)
            {
                foreach (var item in dic)
                {
                    var type = item.Value.GetType();
                    // Every child must be an object; one malformed child logs its key and value
                    // and makes the whole result null.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                    {
                        var v = item.Value as Dictionary<string, object>;
                        list.Add(new LeaderboardEntry(item.Key, v));
                    }
                    else
                    {
                        Debug.LogError(item.Key + ": " + item.Value);
                        result(null);
                        yield break;
                    }
                }

                // Sorts highest score first: children scoring 50, 80 and 20 come out as 80, 50,
                // 20.
                list.Sort((x, y) => y.Score.CompareTo(x.Score));
            }
            // An empty board comes back as a JSON null and gives an empty list.
            result(list);
        }
        else
        {
            LogError(request.responseCode);
            result(null);
        }
    }

    public void GetLeaderboard(string LeaderboardID, int count, Action<List<LeaderboardEntry>> result)
    {
        if (initialised)
        {
            StartCoroutine(GetLeaderboardRoutine(LeaderboardID, count, result));
        }
        else
        {
            result(null);
        }
    }
    #endregion

    #region Rank Scores
    /// <summary>
    /// Calls the rank function with the board ID and two rates, and returns its comma-separated
    /// reply as floats in reverse order.
    /// </summary>
    IEnumerator GetRankScoresRoutine(string LeaderboardID, float rate1, float rate2, Action<List<float>> result)
    {
        // The invariant culture keeps the decimal point as '.', so 0.5 is sent as "0.5" even on
        // devices whose locale would write "0,5".
        string url = getRankScoresURL + "?lbid=" + LeaderboardID + "&rate1=" + rate1.ToString(CultureInfo.InvariantCulture) + "&rate2=" + rate2.ToString(CultureInfo.InvariantCulture);

        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            var list = new List<float>();
            var arr = request.downloadHandler.text.Split(',');
            // Walking backwards reverses the reply, and empty pieces from a trailing or doubled
            // comma are skipped: "10,20,30," becomes [30, 20, 10].
            for (int i = arr.Length - 1; i >= 0; i--)
            {
                if (arr[i].Length > 0)
                {
                    list.Add(float.Parse(arr[i], CultureInfo.InvariantCulture));
                }
            }

            result(list);
        }
        else
        {
            LogError(request.responseCode);
            result(null);
        }
    }

    public void GetRankScores(string leaderboardID, float rate1, float rate2, Action<List<float>> result)
    {
        if (initialised)
        {
            StartCoroutine(GetRankScoresRoutine(leaderboardID, rate1, rate2, result));
        }
        else
        {
            result(null);
        }
    }
    #endregion

    #region Download Asset
    /// <summary>
    /// Streams the body straight into the file at localPath instead of keeping it in memory. The
    /// request is started without yielding on it, so the loop can poll and report progress once per
    /// frame until it is done.
    /// </summary>
    IEnumerator DownloadAssetRoutine(string url, string localPath, string assetName, IProgress<DownloadProgressState> progressHandler, Action<DownloadAssetResult> downloadFinish)
    {
        var handler = new DownloadHandlerFile(localPath, 1024 * 1024 * 10, FileShare.ReadWrite);
        var request = UnityWebRequest.Get(url);
        request.downloadHandler = handler;
        request.SendWebRequest();

        while (!request.isDone)
        {
            // Progress is reported only after some bytes have arrived, so the handler never gets
            // an initial zero report.
            if (progressHandler != null && request.downloadProgress > 0)
                progressHandler.Report(new DownloadProgressState() { bytesTransferred = (long)request.downloadedBytes, totalByteCount = handler.contentLength });
            yield return new WaitForEndOfFrame();
        }

        if (!request.isNetworkError && request.responseCode == 200)
        {
            downloadFinish(new DownloadAssetResult(ResultState.Finished, assetName, localPath, "Download finished."));
        }
        else
        {
            downloadFinish(new DownloadAssetResult(ResultState.Faulted, assetName, localPath, "Download faulted."));
        }
    }

    public void DownloadAsset(DownloadAssetItem item, IProgress<DownloadProgressState> progressHandler, Action<DownloadAssetResult> downloadFinish)
    {
        // Slashes in the folder path become %2F so the whole object name is one URL segment: path
        // "a/b" and name "c.png" give "a%2Fb%2Fc.png". An empty or null path uses the bare name.
        var assetName = item.assetPath != null && item.assetPath.Length > 0 ? item.assetPath.Replace("/", "%2F") + "%2F" + item.assetName : item.assetName;
        string url = storageURL + assetName + "?alt=media";

        // The result carries the plain asset name, not the encoded one.
        StartCoroutine(DownloadAssetRoutine(url, item.LocalUrl, item.assetName, progressHandler, downloadFinish));
    }
    #endregion

    #region Download Meta
    /// <summary>
    /// Keeps the whole response body in memory as bytes; on failure the data is null.
    /// </summary>
    IEnumerator DownloadRoutine(string url, string assetName, Action<DownloadResult> downloadFinish)
    {
        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            downloadFinish(new DownloadResult(ResultState.Finished, assetName, "Download finished.", request.downloadHandler.data));
        }
        else
        {
            downloadFinish(new DownloadResult(ResultState.Faulted, assetName, "Download faulted.", null));
        }
    }

    public void Download(DownloadItem item, Action<DownloadResult> downloadFinish)
    {
        var assetName = item.assetPath != null && item.assetPath.Length > 0 ? item.assetPath.Replace("/", "%2F") + "%2F" + item.assetName : item.assetName;
        string url = storageURL + assetName + "?alt=media";

        StartCoroutine(DownloadRoutine(url, item.assetName, downloadFinish));
    }

    IEnumerator DownloadMetaRoutine(string url, string assetName, Action<DownloadMetaResult> downloadFinish)
    {
        var request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (!request.isNetworkError && request.responseCode == 200)
        {
            // The object's metadata JSON is parsed with Protection.Json; a body that is not a JSON
            // object gives a null dictionary even when the state is Finished.
            var obj = Protection.Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
            downloadFinish(new DownloadMetaResult(ResultState.Finished, assetName, "Download finished.", obj));
        }
        else
        {
            downloadFinish(new DownloadMetaResult(ResultState.Faulted, assetName, "Download faulted.", null));
        }
    }

    public void DownloadMeta(DownloadItem item, Action<DownloadMetaResult> downloadFinish)
    {
        var assetName = item.assetPath != null && item.assetPath.Length > 0 ? item.assetPath.Replace("/", "%2F") + "%2F" + item.assetName : item.assetName;
        // Same object URL as Download, but with ?alt=meta in place of ?alt=media.
        string url = storageURL + assetName + "?alt=meta";

        StartCoroutine(DownloadMetaRoutine(url, item.assetName, downloadFinish));
    }
    #endregion
}
