/*
 * Keeps one persistent Facebook session object that initializes the SDK, logs in with read
 * permissions and builds the Friends list the leaderboard UI reads. Both init and login end in
 * GetFriends, whose Graph reply feeds GetFriendsDatas. That method refills Friends with the player
 * first, starts one picture download per entry and fires LeaderboardUpdate.
 * GetFriendsLeaderboardPoints then fills scores from Firebase and sorts Friends descending, after
 * which GetMyDatas reads the player's rank as their index. Several asynchronous callbacks change
 * Friends, so they look entries up by ID rather than holding indices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System.Text;
using Facebook.MiniJSON;
using UnityEngine.UI;
using System;

public class FacebookManager : MonoBehaviour
{
    /// <summary>
    /// Invoked with no arguments each time GetFriendsDatas finishes rebuilding Friends; when null,
    /// nothing is notified.
    /// </summary>
    public delegate void LeaderboardUpdateDelegate();
    public LeaderboardUpdateDelegate LeaderboardUpdate;

    /// <summary>
    /// Order changes over time: insertion order after GetFriendsDatas (player first), and
    /// score-descending once GetFriendsLeaderboardPoints completes.
    /// </summary>
    public List<FacebookFriendStruct> Friends = new List<FacebookFriendStruct>();

    private string myUserId;
    public GameObject item;

    /// <summary>
    /// Only its child Text is touched, in CallFBLogout, so it must be assigned in the inspector
    /// before logout.
    /// </summary>
    [SerializeField]
    private Button Login;


    #region Singleton
    static FacebookManager instance;
    public static FacebookManager Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// Taken from the access token on login and used as the Firebase key in UpdateScore.
    /// </summary>
    string facebookID;
    public bool IsLoggedIn = false;

    /// <summary>
    /// The first instance becomes the singleton, survives scene loads and starts SDK init. Any
    /// later copy destroys its whole GameObject at once, so only one manager issues Facebook calls.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(instance);
            FB.Init(this.OnInitComplete);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    #region Login / Logout

    // Example: How to implement a FB Login
    public void FBlogin()
    {
        try {
            // user_friends is the permission that lets /me/friends return entries for GetFriends.
            var perms = new List<string>() { "user_friends", "public_profile", "email"};
            FB.LogInWithReadPermissions(perms, this.LoginReadCallback);
        }
        catch(Exception e)
        {
            print(e.ToString());
        }

    }

    //Example: Read permission login
    private void LoginReadCallback(ILoginResult result)
    {
        Debug.Log(result.Error + " facebook error");
        // Success is judged by FB.IsLoggedIn, not by the result object, so a cancelled or failed
        // login just clears IsLoggedIn.
        if (FB.IsLoggedIn)
        {
            IsLoggedIn = true;
            facebookID = AccessToken.CurrentAccessToken.UserId;
            Profile.Instance.facebookID = facebookID;
            SocialManager.Instance.AchievementSetActualStep("Social Friend", 1);
            // GetName and GetFriends start independent Graph calls whose replies can arrive in
            // either order, so the player entry built in GetFriendsDatas may still carry the
            // previous alias.
            GetName();
            GetFriends();
        }
        else IsLoggedIn = false;
    }

    public void CallFBLogout()
    {
        FB.LogOut();
        IsLoggedIn = false;
        Login.GetComponentInChildren<Text>().text = "Login";
    }

    private void OnInitComplete()
    {
        string log = string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
        UnityEngine.Debug.Log(log);

        // Requested whether or not a session exists; without a valid session the Graph call
        // returns an error, which GetFriends only logs.
        GetFriends();
    }

    #endregion

    /// <summary>
    /// Logs a result under exactly one label, checked in order: null, error, cancelled, non-empty
    /// raw result, then empty.
    /// </summary>
    protected void HandleResult(IResult result)
    {
        if (result == null)
        {
            Debug.Log("Null Response\n");
            return;
        }

        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error Response:\n" + result.Error);
        }
        else if (result.Cancelled)
        {
            Debug.Log("Cancelled Response:\n" + result.RawResult);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("Success Response:\n" + result.RawResult);
        }
        else
        {
            Debug.Log("Empty Response\n");
        }
    }

    #region Share

    string shareLink = "https://play.google.com/store/apps/details?id=com.zalderex.daytonarush";
    string shareTitle = "Daytona";
    string shareDescription = "Megosztás teszt";
    string shareImage = "http://i.imgur.com/j4M7vCO.jpg";

    /// <summary>
    /// Posts the link with the fixed title, description and image fields above; the outcome is only
    /// logged through HandleResult.
    /// </summary>
    public void Share()
    {
        FB.ShareLink(
            new Uri(shareLink),
            shareTitle,
            shareDescription,
            new Uri(shareImage),
            this.HandleResult);
    }

    #endregion

    /// <summary>
    /// Returns the value cast to string when the key exists and string.Empty when it is absent; a
    /// present non-string value makes the cast throw InvalidCastException.
    /// </summary>
    string getDataValueForKey(Dictionary<string, object> dict, string key)
    {
        object value;
        if (dict.TryGetValue(key, out value))
        {
            return (string)value;
        }

        return string.Empty;
    }

    /// <summary>
    /// Flattens a dictionary into key:value pairs joined by commas; for example, {a:1, b:2} gives
    /// a:1,b:2. TrimEnd strips every trailing comma, so a last value ending in commas loses them
    /// too.
    /// </summary>
    string GetLine(Dictionary<string, object> d)
    {
        StringBuilder builder = new StringBuilder();
        foreach (var pair in d)
        {
            builder.Append(pair.Key).Append(":").Append(pair.Value).Append(',');
        }

        string line = builder.ToString();
        line = line.TrimEnd(',');
        return line;
    }

    #region User Images

    /// <summary>
    /// Linear search that returns the texture of the first entry with a matching ID, or null when
    /// none matches; it may still be the blank placeholder until UserImage's reply lands.
    /// </summary>
    public Texture2D GetFaceImage(string FacebookID)
    {
        for (int i = 0; i < Friends.Count; i++)
        {
            if (Friends[i].ID == FacebookID)
                return Friends[i].image;
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Rebuilds Friends from the Graph "data" array, with the player first when withMe is true.
    /// Pictures start as blank 128×128 textures until the download replaces them, and scores stay 0
    /// until GetFriendsLeaderboardPoints.
    /// </summary>
    public void GetFriendsDatas(string FBresult, bool withMe)
    {
        // Every call replaces the list, so textures and scores from the previous list are not
        // carried over.
        Friends.Clear();

        var dict = Json.Deserialize(FBresult) as Dictionary<string, object>;
        // The friend list comes as a top-level data array; a reply without it throws here and
        // leaves Friends empty.
        List<System.Object> rawEntries = (List<System.Object>)dict["data"];

        if (withMe)
        {
            FacebookFriendStruct me = new FacebookFriendStruct();
            me.name = Profile.Instance.playerAlias;
            // The player's ID is read from the current access token, so this path needs a
            // logged-in session.
            me.ID = AccessToken.CurrentAccessToken.UserId;
            me.image = new Texture2D(128, 128, TextureFormat.DXT1, false);
            me.itsMe = true;
            Friends.Add(me);
            StartCoroutine(UserImage(me.ID));
        }

        foreach (object o in rawEntries)
        {
            FacebookFriendStruct friend = new FacebookFriendStruct();
            Dictionary<string, object> raw = o as Dictionary<string, object>;
            friend.name = raw["name"].ToString();
            friend.ID = raw["id"].ToString();
            friend.image = new Texture2D(128, 128, TextureFormat.DXT1, false);
            Friends.Add(friend);
            Debug.Log(friend.name + " " + friend.score);

            // One download per friend, matched back to its entry by ID when the reply returns.
            StartCoroutine(UserImage(friend.ID));
        }

        // Fires before pictures arrive and before any scores are fetched, so listeners see zero
        // scores and placeholder images at this point.
        if (LeaderboardUpdate != null) LeaderboardUpdate();
    }

    #region Score Save/Load
    /// <summary>
    /// Writes only when logged in, under the player's Facebook ID; the reply is only logged.
    /// </summary>
    public void UpdateScore(float score)
    {
        if (IsLoggedIn)
        {
            FirebaseManager.Instance.UpdateUserScore("Leaderboards/facebook", score, (entry) =>
            {
                Debug.Log("Facebook update score: " + (entry != null ? "true" : "false"));
            }, facebookID);
        }
    }

    /// <summary>
    /// Sends one Firebase request per friend and counts replies, failed ones included. When all
    /// have arrived, it sorts by score descending and reports true. An empty Friends list, or not
    /// being logged in, reports true without fetching.
    /// </summary>
    public void GetFriendsLeaderboardPoints(Action<bool> result = null)
    {
        if (IsLoggedIn)
        {
            // Captured by every callback below and used to tell when the last reply has arrived.
            int count = 0;
            if (Friends.Count == 0 && result != null)
                result(true);
            for (int i = 0; i < Friends.Count; i++)
            {
                // Friends[i].ID is read when each request is made, so every request targets one
                // entry even though replies arrive in any order.
                FirebaseManager.Instance.GetUserScore("Leaderboards/facebook", (entry) =>
                {
                    // A reply is applied only when Key is true and its Uid matches a current
                    // entry; otherwise that entry keeps its previous score.
                    if (entry.Key)
                    {
                        for (int j = 0; j < Friends.Count; j++)
                        {
                            if (entry.Value != null && Friends[j].ID == entry.Value.Uid)
                            {
                                Friends[j].score = entry.Value.Score;
                                break;
                            }
                        }
                    }
                    count++;
                    // Compared against Friends.Count at reply time, so if the list is rebuilt
                    // mid-flight the new length is what counts.
                    if (count >= Friends.Count)
                    {
                        Friends.Sort(delegate (FacebookFriendStruct x, FacebookFriendStruct y)
                        {
                            // Comparing y to x gives descending order; for example, scores 5, 9, 2
                            // end as 9, 5, 2, so index 0 is the top scorer.
                            return y.score.CompareTo(x.score);
                        });
                        if (result != null)
                            result(true);
                    }
                }, Friends[i].ID);
            }
        }
        else
        {
            if (result != null)
                result(true);
        }
    }

    /// <summary>
    /// Returns the entry flagged itsMe and records its current index as rank, or returns null if
    /// the player entry is absent.
    /// </summary>
    public FacebookFriendStruct GetMyDatas()
    {
        for (int i = 0; i < Friends.Count; i++)
        {
            if (Friends[i].itsMe)
            {
                // Rank is the zero-based index, so third place gives rank 2. It only reflects
                // standings after GetFriendsLeaderboardPoints has sorted the list.
                Friends[i].rank = i;
                return Friends[i];
            }
        }
        return null;
    }
    #endregion

    public void GetName()
    {
        // On success, replaces the profile alias with the Facebook name and saves the profile at
        // once; on error the alias is left unchanged.
        FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                IDictionary dict = Facebook.MiniJSON.Json.Deserialize(result.RawResult) as IDictionary;

                Profile.Instance.playerAlias = dict["name"].ToString();
                SetupManager.Instance.SaveProfile();
            }
            else
            {
                Debug.LogWarning("received error=" + result.Error);
            }
        });
    }

    /// <summary>
    /// Returns to the main menu scene and shows the persistent canvas again.
    /// </summary>
    public void back()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main Menu");
        CanvasManager.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fires the picture request and waits only 0.1 seconds after it; the reply is handled in the
    /// callback, independent of the coroutine.
    /// </summary>
    IEnumerator UserImage(string userid)
    {
        FB.API("https://graph.facebook.com/" + userid + "/picture?type=large", HttpMethod.GET, delegate (IGraphResult result)
        {
            // Searches by ID at reply time because Friends may have been sorted or rebuilt since
            // the request; if the ID is gone, the texture is dropped.
            int i = 0;
            while (i < Friends.Count && Friends[i].ID != userid)
            {
                i++;
            }
            if (i < Friends.Count)
                Friends[i].image = result.Texture;
        });
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// On success the raw reply goes to GetFriendsDatas with the player included; on error Friends
    /// is left unchanged.
    /// </summary>
    public void GetFriends()
    {
        FB.API("/me/friends", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("FACEBOOK LOG " + result.RawResult.ToString());
                GetFriendsDatas(result.RawResult, true);
            }
            else
            {
                Debug.LogWarning("received error=" + result.Error);
            }
        });
    }
}
