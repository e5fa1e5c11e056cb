/*
 * Holds the sponsored events parsed from a tab-separated table and keeps CurrentEvent on the one
 * whose window contains server time. Setup fills the list and picks the live event; on the main
 * menu scene LateUpdate repeats the pick whenever none is set or the window has been left, and
 * lets the live event re-roll its daily picks. LeaderboardEntry carries a uid, nickname and score
 * between the leaderboard service and the events.
 */
using System;
using System.Collections.Generic;
using Protection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class LeaderboardEntry
{
    private string uid;
    private string nickName;
    private float score;

    public LeaderboardEntry(LeaderboardEntry source)
    {
        uid = source.uid;
        score = source.score;
        nickName = source.nickName;
    }

    public LeaderboardEntry(string uid, float score, string nick)
    {
        this.uid = uid;
        this.score = score;
        this.nickName = nick;
    }

    public LeaderboardEntry(string uid, Dictionary<string, object> data)
    {
        this.uid = uid;
        object o = null;
        // The score arrives as double or Int64, and any other type leaves it at 0; a missing
        // nickName becomes Anonymous, a non-string one makes the cast throw.
        if (data.TryGetValue("score", out o))
        {
            if (o is double) score = (float)(double)o;
            else if (o is Int64) score = (float)(Int64)o;
        }
        else score = 0;
        nickName = data.TryGetValue("nickName", out o) ? (string)o : "Anonymous";
    }

    public string Uid
    {
        get { return uid; }
    }

    public string NickName
    {
        get { return nickName; }
    }

    public float Score
    {
        get { return score; }
    }

    /// <summary>
    /// The nickname is JSON-escaped and the score uses invariant culture, so 1234.5 prints with a
    /// dot: {"nickName":"Racer","score":1234.5}.
    /// </summary>
    public string ToJson()
    {
        string s = "{\"nickName\":" + MiniJSON.Json.Serialize(nickName) + ",";
        s += "\"score\":" + score.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        return s;
    }
}

public class SponsoredEventManager : MonoBehaviour
{
    public const int EntryFee = 1;
    [HideInInspector]
    public SponsorEvent CurrentEvent;
    private int mainMenuIndex;
    /// <summary>
    /// Eight names, the same count as the reward columns SponsorEvent.Create reads.
    /// </summary>
    public static string[] CATEGORYNAME = {"LEADER", "2nd", "3rd", "TOP10", "TOP100", "RACERS", "DRIVERS", "ROOKIES" };
    public int eventIndex;
    public List<SponsorEvent> Events = new List<SponsorEvent>();

    //--------------------- XSINGLETON ---------------------
    private static SponsoredEventManager instance = null;
    public static SponsoredEventManager Instance { get { return instance; } }

    /// <summary>
    /// The first instance survives scene loads and later copies are destroyed at once;
    /// mainMenuIndex is -1 if the scene path is not in the build.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            CurrentEvent = null;
            DontDestroyOnLoad(this.gameObject);

            mainMenuIndex = SceneUtility.GetBuildIndexByScenePath("Main Menu");
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

    private void LateUpdate()
    {
        if (mainMenuIndex == SceneManager.GetActiveScene().buildIndex)
        {
            if (!SetupManager.IsServerTimeSynced)
            {
                CurrentEvent = null;
                return;
            }

            DateTime now = SetupManager.ServerTime;

            // RefreshEvents runs every frame while no event is live, and once when server time
            // leaves the current window.
            if (CurrentEvent == null || now.CompareTo(CurrentEvent.Start) < 0 || now.CompareTo(CurrentEvent.End) > 0)
                RefreshEvents();

            if (CurrentEvent != null)
                CurrentEvent.UpdateDailyRewards();
        }
    }

    /// <summary>
    /// Only the first ended event still in notRewardedEvents is checked per call; resultEvent gets
    /// it with its rank, or null and -1 when none qualifies, the score is missing or not positive,
    /// or the rank request returns nothing.
    /// </summary>
    public void GetNoneRewardedEventWithRank(Action<KeyValuePair<SponsorEvent, int>> resultEvent)
    {
        bool eventFound = false;

        for (int index = 0; index < Instance.Events.Count; index++) {
            SponsorEvent Event = Instance.Events[index];
            if (SetupManager.ServerTime >= Event.End && Profile.Instance.notRewardedEvents.Contains(Event.LeaderboardID))
            {
                // User d score-ja
                Event.GetUserScore(delegate(bool success) { 
                    if (success && Event.UserLeaderboardEntry != null && Event.UserLeaderboardEntry.Score > 0)
                    {
                        // sajat rank
                        FirebaseManager.Instance.GetRankScores(Event.LeaderboardServerID, Profile.DRIVERS_SCORE_RATE, Profile.ROOKIES_SCORE_RATE, delegate (List<float> result)
                        {
                            if (result != null)
                            {
                                // Rank is the index of the first listed score not above the
                                // player's, or the list length, capped at the last reward; for
                                // 900, 500, 100 and a player at 600 it is 1.
                                int rank = result.Count;
                                for (int i = 0; i < result.Count; i++)
                                {
                                    if (result[i] <= Event.UserLeaderboardEntry.Score)
                                    {
                                        rank = i;
                                        break;
                                    }
                                }

                                if (rank >= Event.Rewards.Count)
                                    rank = Event.Rewards.Count - 1;

                                resultEvent(new KeyValuePair<SponsorEvent,int>(Event, rank));
                            }
                            else
                                resultEvent(new KeyValuePair<SponsorEvent, int>(null, -1));
                        });
                        
                    }
                    else
                        resultEvent(new KeyValuePair<SponsorEvent, int>(null, -1));
                });
                // Set once the request starts so the not-found result below is not also sent.
                eventFound = true;
                break;
            }
        }

        if (!eventFound)
            resultEvent(new KeyValuePair<SponsorEvent, int>(null, -1));
    }

    public void Setup(string text)
    {
        Events.Clear();

        if (text != null && text.Length > 0)
        {
            string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines != null && lines.Length > 0)
            {
                string[] header = null;
                foreach (var line in lines)
                {
                    string[] cells = line.Split(new string[] { "\t" }, StringSplitOptions.None);
                    if (cells != null && cells.Length > 0)
                    {
                        // A row starting with event name or an empty cell becomes the header for
                        // later rows; rows before any header pass null, which Create turns into
                        // null.
                        if (cells[0].Equals("event name") || cells[0].Length == 0)
                        {
                            header = cells;
                            continue;
                        }
                        else
                        {
                            SponsorEvent newEvent = SponsorEvent.Create(header, cells);
                            if (newEvent != null)
                                Events.Add(newEvent);
                        }
                    }
                }
            }
        }

        RefreshEvents();
    }

    /// <summary>
    /// Scans from last to first, so with overlapping windows the earliest listed live event wins;
    /// both window ends count as live.
    /// </summary>
    public void RefreshEvents(bool currentOnly = false)
    {
        CurrentEvent = null;
        DateTime now = SetupManager.ServerTime;
        for (int i = Events.Count - 1; i >= 0; i--)
        {
            if (now.CompareTo(Events[i].Start) >= 0 && now.CompareTo(Events[i].End) <= 0)
            {
                CurrentEvent = Events[i];
                eventIndex = i;

                // When the stored price is absent or not positive, the first inactive track's
                // price is used, and it stays as read if every track is active.
                int price = ProtectedPlayerPrefs.GetInt("TrackDiscountPrice_" + Events[i].LeaderboardID, -1);

                if (price <= 0) {
                    List<RaceTrack> Tracks = TuningManager.Tracks;
                    foreach (RaceTrack track in Tracks)
                    {
                        if (!track.IsActive)
                        {
                            price = track.purchasePriceSC;
                            break;
                        }
                    }
                }

                ProtectedPlayerPrefs.SetInt("TrackDiscountPrice_" + Events[i].LeaderboardID, price);
                CurrentEvent.TrackDiscountPrize = price;
            }
            else
            {
                // Events outside their window lose their stored price, so it is picked afresh if
                // they go live.
                ProtectedPlayerPrefs.DeleteKey("TrackDiscountPrice_" + Events[i].LeaderboardID);                
            }
        }
    }

}
