/*
 * Models one sponsored leaderboard event read from a tab-separated row, with eight placement
 * reward entries and three daily tiers whose score thresholds unlock randomly drawn pilots or
 * paint jobs. The three picks are rolled with the server day of year as seed, so they change once
 * per day. StartRuningEvent snapshots the tiers still open today into a RunningEventData, and
 * FinishRuningEvent grants the tiers the score reached, stores the best tier of the day under the
 * EDRD preference and submits the better score to the leaderboard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reward
{
    public BaseTuning tuning;
    public int ammount, compensate;
};

/// <summary>
/// Snapshot taken when a run starts: its day, the leaderboard entry at that moment and the still
/// open tiers keyed by score threshold.
/// </summary>
public class RunningEventData
{
    private int entryDay;
    private LeaderboardEntry entryData;
    private Dictionary<float, BaseTuning> dailyRewards;

    public RunningEventData(int entryDay, LeaderboardEntry entryData, Dictionary<float, BaseTuning> rewards)
    {
        this.entryDay = entryDay;
        this.entryData = entryData;
        this.dailyRewards = rewards;
    }

    public int EntryDay
    {
        get { return this.entryDay; }
    }

    public Dictionary<float, BaseTuning> DailyRewards
    {
        get { return this.dailyRewards; }
    }

    public List<Lootinfo> GetRewardsFromScore(float score)
    {
        List<Lootinfo> result = new List<Lootinfo>();
        // pieces starts at 4 minus the number of open tiers and rises by one per entry, reached or
        // not; with all three tiers open the entries get 1, 2 and 3 pieces, with one open it gets
        // 3.
        int pieces = 3 - dailyRewards.Count + 1;
        foreach (var r in dailyRewards)
        {
            if (r.Key <= score)
            {
                Lootinfo li = TuningManager.Instance.DropTuningCard(r.Value, pieces, false);
                // A positive compensate on the drop becomes fragments on the profile:
                // FragmentPieces of the card times compensate.
                if (li != null && li.compensate > 0) {
                    Profile profile = Profile.Instance;
                    profile.Fragment = profile.Fragment + (TuningManager.Instance.FragmentPieces(li.info) * li.compensate);
                }
                if (li != null) result.Add(li);
            }
            ++pieces;
        }

        return result;
    }
}

[System.Serializable]
public class SponsorEvent
{
    /// <summary>
    /// GetDailyRewardLevelFromScore and RunningEventData.GetRewardsFromScore hard-code this count
    /// of three too.
    /// </summary>
    public const int MAX_DAILY_REWARDS = 3;
    /// <summary>
    /// Fallback thresholds Create uses for any missing or unparsable score in cell 15.
    /// </summary>
    private static float[] defDailyRevardScores = new float[MAX_DAILY_REWARDS] { 20000, 50000, 100000 };
    private DateTime start;
    private DateTime end;
    private string name;
    private string bannerName;
    private string leaderboardID;
    private string trackName;
    private int dayOfDailyReward = 0;
    private DayPeriod eventTOD;
    private BaseTuning[] dailyReward = new BaseTuning[MAX_DAILY_REWARDS];
    private float[] dailyRewardScores = new float[MAX_DAILY_REWARDS];
    /// <summary>
    /// Day of the best run in the high 32 bits and the tier it reached in the low 32; 0 means no
    /// tier.
    /// </summary>
    private long dailyRewardData;
    private List<SponsorEventReward> rewards;
    public LeaderboardEntry UserLeaderboardEntry;
    private RunningEventData runningEventData;
    public int TrackDiscountPrize;

    private SponsorEvent(string name, string banner, DateTime start, DateTime end, 
        DayPeriod tod, string leaderboardID, List<SponsorEventReward> rewards, string tName, 
        float[] scores)
    {
        this.name = name;
        this.bannerName = banner;
        this.start = start;
        this.end = end;
        this.eventTOD = tod;
        this.leaderboardID = leaderboardID;
        this.trackName = tName;
        this.rewards = rewards;
        dailyRewardScores = scores;
        UpdateDailyRewards(true);

        dailyRewardData = 0;
        // EDRD holds a single record, leaderboard ID, a colon, then the packed value; a record not
        // naming this event, a missing part or a failed parse leave the value at 0.
        string stored = Protection.ProtectedPlayerPrefs.GetString("EDRD");
        if (stored.Contains(leaderboardID))
        {
            string[] values = stored.Split(':');
            if (values.Length > 1)
                Int64.TryParse(values[1], out dailyRewardData);
        }

        runningEventData = null;
    }

    public DateTime Start
    {
        get { return this.start; }
    }

    public DateTime End
    {
        get { return this.end; }
    }

    public string Name
    {
        get { return this.name; }
    }

    public string LeaderboardID
    {
        get { return this.leaderboardID; }
    }

    public string LeaderboardServerID
    {
        get { return "Leaderboards/" + this.leaderboardID; }
    }

    public string BannerName
    {
        get { return this.bannerName; }
    }

    public string TrackName
    {
        get { return this.trackName; }
    }

    public DayPeriod EventTimeOfDay
    {
        get { return this.eventTOD; }
    }

    public BaseTuning[] DailyRewards
    {
        get { return this.dailyReward; }
    }

    public float[] DailyRevardScores
    {
        get { return this.dailyRewardScores; }
    }

    /// <summary>
    /// Same day unit as StartRuningEvent: whole days since DateTime.MinValue.
    /// </summary>
    public int DailyRewardDays
    {
        get { return (int)(this.dailyRewardData >> 32); }
    }

    public uint DailyRewardLevel
    {
        get { return (uint)(this.dailyRewardData & 0xFFFFFFFF); }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<SponsorEventReward> Rewards {
        get { return this.rewards.AsReadOnly(); }
    }

    /// <summary>
    /// Once End has passed, every part of the text comes out negative or zero.
    /// </summary>
    public string TimeUntilEnd
    {
        get
        {
            TimeSpan remainingTime = end.Subtract(SetupManager.ServerTime);

            return string.Format("{0}d {1:00}h {2:00}m {3:00}s",
				remainingTime.Days, remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
        }
    }

    public string TimeUntilNextDailyReward
    {
        get
        {
            DateTime now = SetupManager.ServerTime;

            // Counts down to the next server midnight, when UpdateDailyRewards rolls new picks: at
            // 18:30:15 it shows 5h 29m 44s.
            return string.Format("{0}h {1:00}m {2:00}s",
                23 - now.Hour, 59 - now.Minute, 59 - now.Second);
        }
    }

    public RunningEventData RunningEventData
    {
        get { return this.runningEventData; }
    }

    /// <summary>
    /// Returns the highest tier whose threshold the score meets, 1 to 3, or 0 for none; with the
    /// default thresholds a score of 60000 gives 2.
    /// </summary>
    private uint GetDailyRewardLevelFromScore(float score)
    {
        for (int level = 2; level >= 0; --level)
        {
            if (score >= DailyRevardScores[level])
                return (uint)(level + 1);
        }

        return 0;
    }

    /// <summary>
    /// The reward is matched with == against today's picks, the first slot winning, and one not
    /// among them is unavailable. With a leaderboard entry and a nonzero tier stored for that same
    /// day, only slots above the tier stay open, so tier 2 leaves just slot 3.
    /// </summary>
    public bool IsRewardAvailable(BaseTuning reward, int timeInDays)
    {
        int rewardIndex = 0;

        for (int i = 0; i < MAX_DAILY_REWARDS; ++i)
        {
            if (reward == dailyReward[i])
            {
                rewardIndex = i + 1;
                break;
            }
        }

        if (rewardIndex > 0) {
            if (this.UserLeaderboardEntry != null && timeInDays - this.DailyRewardDays == 0 && this.DailyRewardLevel > 0)
            {
                return rewardIndex > this.DailyRewardLevel;
            }
            return true;
        }

        return false;
    }

    public Dictionary<float, BaseTuning> GetAvailableRewards(int timeInDays)
    {
        int lvl = 0;

        // Same test as IsRewardAvailable: tiers up to one already earned today are skipped.
        if (this.UserLeaderboardEntry != null && timeInDays - this.DailyRewardDays == 0 && this.DailyRewardLevel > 0)
        {
            lvl = (int)this.DailyRewardLevel;
        }

        Dictionary<float, BaseTuning> result = new Dictionary<float, BaseTuning>();
        for (int i = lvl; i < MAX_DAILY_REWARDS; ++i)
        {
            // Keyed by threshold, so two equal thresholds make Add throw.
            result.Add(this.DailyRevardScores[i], this.dailyReward[i]);
        }

        return result;
    }

    public void StartRuningEvent()
    {
        if (runningEventData != null)
            Debug.LogWarning("Már fut egy esemény!!!");

        int day = new TimeSpan(SetupManager.ServerTime.Ticks).Days;
        // Calling this while a run is open only logs and then replaces the snapshot.
        runningEventData = new RunningEventData(day, UserLeaderboardEntry, GetAvailableRewards(day));
    }

    private void UpdateLeaderboard(float score)
    {
        // A null entry in the callback repeats the same submission; a non-null one becomes
        // UserLeaderboardEntry.
        FirebaseManager.Instance.UpdateUserScore(LeaderboardServerID, score, delegate (LeaderboardEntry entry)
        {
            if (entry != null)
            {
                UserLeaderboardEntry = entry;
            }
            else UpdateLeaderboard(score);
        });
    }

    public List<Lootinfo> FinishRuningEvent(float score)
    {
        List<Lootinfo> rewards = null;
        if (runningEventData != null)
        {
            rewards = this.RunningEventData.GetRewardsFromScore(score);

            uint level = GetDailyRewardLevelFromScore(score);
            if(level >= 3)
                SocialManager.Instance.AchievementSetActualStep("Finally!", 1);

            int day = this.RunningEventData.EntryDay;
            // A weaker run the same day keeps the level reached; level 0 on another day clears the
            // record. The day comes from EntryDay, so a run crossing midnight counts for its start day.
            if (day == DailyRewardDays && DailyRewardLevel > level)
                level = DailyRewardLevel;
            // Example: day 100 and tier 2 give 100 shifted left 32 bits, or 2, which is
            // 429496729602.
            dailyRewardData = (level > 0 ? ((Int64)day << 32 | level) : 0);
            // Writes the record the constructor reads back, replacing any record stored for
            // another event.
            Protection.ProtectedPlayerPrefs.SetString("EDRD", leaderboardID + ":" + dailyRewardData);
            // The leaderboard only receives the higher of the known best and this run's score.
            if (UserLeaderboardEntry != null && UserLeaderboardEntry.Score > score)
            {
                score = UserLeaderboardEntry.Score;
            }
            UpdateLeaderboard(score);
            runningEventData = null;
        }
        else Debug.LogWarning("Nem futott egy esemény sem!!!");

        return rewards;
    }

    /// <summary>
    /// Seeding with the day of year gives every client the same three picks for a server day, drawn
    /// from pilots and paint jobs together with repeats allowed; the generator is then reseeded
    /// from the current millisecond so later UnityEngine.Random users don't get a fixed sequence.
    /// </summary>
    internal void UpdateDailyRewards(bool force = false)
    {
        // Rolls again once the server day of year changes, or when forced.
        int dayOfYear = SetupManager.ServerTime.DayOfYear;
		if (force || dayOfYear != this.dayOfDailyReward)
		{
            dayOfDailyReward = dayOfYear;

            int pilotCount = TuningManager.Pilots.Count;
            int paintCount = TuningManager.PaintJobs.Count;

            UnityEngine.Random.InitState(dayOfYear);
            for (int i = 0; i < MAX_DAILY_REWARDS; ++i)
            {
                int rewardIndex = UnityEngine.Random.Range(0, pilotCount + paintCount);
                // Example: with 4 pilots and 6 paint jobs the draw is 0 to 9, and 5 picks
                // PaintJobs[1].
                dailyReward[i] = (rewardIndex < pilotCount) ? TuningManager.Pilots[rewardIndex] :
                    TuningManager.PaintJobs[rewardIndex - pilotCount];
            }
            UnityEngine.Random.InitState(SetupManager.ServerTime.Millisecond);
        }
    }

    public void GetUserScore(Action<bool> success = null)
    {
        // On success the fetched entry, which may be null, replaces UserLeaderboardEntry and true
        // is reported; on failure the entry is untouched and false is reported.
        FirebaseManager.Instance.GetUserScore(LeaderboardServerID, delegate(KeyValuePair<bool, LeaderboardEntry> result)
        {
            if (result.Key)
            {
                UserLeaderboardEntry = result.Value != null ? result.Value : null;
                if (success != null)
                    success(true);
            }
            else if (success != null)
                success(false);
        });
    }

    /// <summary>
    /// Cells: 0 name, 1 leaderboard ID, 2 banner, 3 and 4 start and end, 5 to 12 rewards whose
    /// positions come from the same header columns, 13 track, 14 DAY or else night, 15 thresholds
    /// joined by |. A failure in the reward columns, a null header included, returns null; later
    /// failures reach the caller.
    /// </summary>
    public static SponsorEvent Create(string[] header, string[] cells)
    {
        List<SponsorEventReward> spRewards = new List<SponsorEventReward>();

        for (int i = 5; i < 5+8; ++i)
        {
            try
            {
                // A header of 10001 becomes int.MaxValue; any other header must parse as an
                // integer.
                int value = header[i] == "10001" ? int.MaxValue : Convert.ToInt32(header[i]);
                SponsorEventReward reward = SponsorEventReward.Create(value, cells[i]);

                spRewards.Add(reward);
            }
            catch
            {
                Debug.Log("");
                return null;
            }
        }

        string[] scores = cells[15].Split(new char[] { '|' });
        float[] revardScores = new float[MAX_DAILY_REWARDS];
        // An unparsable threshold falls back to its own default; a count other than three replaces
        // all three.
        if (scores != null && scores.Length == MAX_DAILY_REWARDS)
        {
            for (int i = 0; i < MAX_DAILY_REWARDS; ++i)
            {
                try
                {
                    revardScores[i] = Convert.ToSingle(scores[i]);
                }
                catch
                {
                    revardScores[i] = defDailyRevardScores[i];
                    continue;
                }
            }
        }
        else
        {
            for (int i = 0; i < MAX_DAILY_REWARDS; ++i)
                revardScores[i] = defDailyRevardScores[i];
        }

        return new SponsorEvent(cells[0], cells[2],
                                    Convert.ToDateTime(cells[3]), Convert.ToDateTime(cells[4]),
                                    cells[14] == "DAY" ? DayPeriod.DAY : DayPeriod.NIGHT,
                                    cells[1].ToString(),
                                    spRewards,
                                    cells[13], revardScores);
    }
}

/// <summary>
/// One placement reward: the position from the header and three amounts read in the order HC,
/// fragment, SC.
/// </summary>
[System.Serializable]
public class SponsorEventReward
{
    private int position;
    private int rewardHC;
    private int rewardFragment;
    private int rewardSC;

    private SponsorEventReward(int pos, int hc, int fragment, int sc)
    {
        this.position = pos;
        this.rewardHC = hc;
        this.rewardFragment = fragment;
        this.rewardSC = sc;
    }

    public int Position
    {
        get { return this.position; }
    }

    public int RewardHC
    {
        get { return this.rewardHC; }
    }

    public int RewardFragment
    {
        get { return this.rewardFragment; }
    }

    public int RewardSC
    {
        get { return this.rewardSC; }
    }

    /// <summary>
    /// Needs at least three |-separated parts, extras ignored; a null or short string logs and
    /// returns null, while a non-numeric part makes int.Parse throw to the caller.
    /// </summary>
    public static SponsorEventReward Create(int position, string data)
    {
        if (data != null)
        {
            string[] elements = data.Split(new char[] { '|' });
            if (elements.Length >= 3)
            {
                int hc = int.Parse(elements[0]);
                int fragment = int.Parse(elements[1]);
                int sc = int.Parse(elements[2]);

                return new SponsorEventReward(position, hc, fragment, sc);
            }
        }
        Debug.Log("SponsorEventReward Create Failed!");
        return null;
    }
}
