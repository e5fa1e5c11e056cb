/*
 * Gives every track a distance goal with an SC reward. Missions are held in the static
 * trackMissions table keyed by track NameID and stored through ProtectedPlayerPrefs as
 * goal:reward:state strings. UpdateTrackMissionTime rebuilds all of them once twelve hours of
 * server time have passed since the half-day start in missionStartTime. UpdateTrackMission marks
 * the current track's mission complete during a race, and ClaimReward pays it out and saves.
 */
using System.Collections;
using System;
using UnityEngine;

public class TrackMission
{
    private int rewardSC;
    private float missionGoal;
    private TrackMissionState state;

    public static Hashtable trackMissions = new Hashtable();
    private static int taskCounter = 0;
    private static long missionStartTime = 0;
    private static int refreshTime = 12;

    /// <summary>
    /// The goal is 50–70% of the best survival distance, cut down to a multiple of 100 and never
    /// below 6000; with no record it is 6000. For example, a best of 12345 × 0.6 = 7407 becomes
    /// 7400, and 8000 × 0.55 = 4400 is raised to 6000. The reward is 3000–6000 inclusive, because
    /// the integer upper bound is exclusive.
    /// </summary>
    public TrackMission()
    {
        float bestDistance = Profile.Instance.survivalBest.YardDistance;

        this.missionGoal = bestDistance == 0 ? 6000 : bestDistance * UnityEngine.Random.Range(0.5f, 0.7f);
        this.missionGoal = (int)(this.missionGoal / 100) * 100;
        this.missionGoal = Mathf.Max(this.missionGoal, 6000);

        rewardSC = UnityEngine.Random.Range(3000, 6001);

        this.state = TrackMissionState.Incomplete;
    }

    public TrackMission(float missionGoal, int rewardSC, TrackMissionState state)
    {
        this.missionGoal = missionGoal;
        this.rewardSC = rewardSC;
        this.state = state;
    }

    public int Reward
    {
        get { return rewardSC; }
    }

    public float Goal
    {
        get { return missionGoal; }
    }

    public TrackMissionState State
    {
        get { return state; }
    }

    public static int TaskCounter
    {
        get { return taskCounter; }
    }

    public static void Save()
    {
        Protection.ProtectedPlayerPrefs.SetLong("TMStartTime", missionStartTime);
        Protection.ProtectedPlayerPrefs.SetInt("TMCounter", taskCounter);

        foreach (string trackName in trackMissions.Keys)
        {
            TrackMission tm = trackMissions[trackName] as TrackMission;
            // State is written as its integer value; Load splits on ':' and reads the fields in
            // the same order.
            Protection.ProtectedPlayerPrefs.SetString("TM" + trackName, tm.missionGoal.ToString() + ":" + tm.rewardSC.ToString() + ":" + ((int)tm.state).ToString());
        }
    }

    public static void Load()
    {
        missionStartTime = Protection.ProtectedPlayerPrefs.GetLong("TMStartTime");
        taskCounter = Protection.ProtectedPlayerPrefs.GetInt("TMCounter");

        for (int i = 0; i < TuningManager.Tracks.Count; i++)
        {
            string nameId = TuningManager.Tracks[i].NameID;
            // Tracks already in the table keep their in-memory mission, and a stored entry with
            // fewer than three fields is skipped.
            if (trackMissions.ContainsKey(nameId))
                continue;

            string[] fields = Protection.ProtectedPlayerPrefs.GetString("TM" + nameId).Split(':');
            if (fields != null && fields.Length >= 3)
                trackMissions.Add(nameId, new TrackMission(float.Parse(fields[0]), int.Parse(fields[1]), (TrackMissionState)int.Parse(fields[2])));
        }
    }

    private static void CreateTrackMission(string trackID)
    {
        if (trackMissions.ContainsKey(trackID))
            trackMissions.Remove(trackID);
        trackMissions.Add(trackID, new TrackMission());
    }

    private static void AddNewTrackMissions()
    {
        DateTime serverDateTime = SetupManager.ServerTime;

        // Snaps the start to the last 00:00 or 12:00 of server time, so 15:40 becomes 12:00 the
        // same day.
        missionStartTime = new DateTime(serverDateTime.Year, serverDateTime.Month, serverDateTime.Day, serverDateTime.Hour < 12 ? 0 : 12, 0, 0).Ticks;

        for (int i = 0; i < TuningManager.Tracks.Count; i++)
        {
            CreateTrackMission(TuningManager.Tracks[i].NameID);
        }
    }

    public static void UpdateTrackMission()
    {
        if (TuningManager.currentTrack == null)
            return;

        // Hashtable returns null for a missing key and the as cast keeps it null, so a track
        // without a mission is ignored. Completion happens once: the state leaves Incomplete and
        // taskCounter rises by one.
        TrackMission mission = trackMissions[TuningManager.currentTrack.NameID] as TrackMission;
        if (mission != null && mission.state == TrackMissionState.Incomplete && GameMode.Instance.raceStats.YardDistance >= mission.missionGoal)
        {
            mission.state = TrackMissionState.Complete;
            taskCounter++;
        }
    }

    public static void UpdateTrackMissionTime(bool load = false)
    {
        if (load)
            Load();

        // No refresh happens while a GameMode exists, so goals do not change mid-race, and none
        // happens until server time is synced.
        if (GameMode.Instance)
            return;

        if (SetupManager.IsServerTimeSynced)
        {
            TimeSpan serverSpan = TimeSpan.FromTicks(SetupManager.ServerTime.Ticks - missionStartTime);
            TimeSpan refreshSpan = TimeSpan.FromHours(refreshTime);

            // For example, a start of 12:00 and a time of 00:05 the next day give 12h05m elapsed,
            // so every mission is rebuilt with a start of 00:00.
            if (serverSpan >= refreshSpan)
            {
                AddNewTrackMissions();

                Save();

                SetupManager.Instance.SaveProfile();
            }
        }
    }

    public void ClaimReward()
    {
        state = TrackMissionState.Received;

        Profile.Instance.AddSc(rewardSC, true);

        Save();

        SetupManager.Instance.SaveProfile();
    }

    public static TimeSpan GetNextMissionTime()
    {
        missionStartTime = Protection.ProtectedPlayerPrefs.GetLong("TMStartTime");

        TimeSpan serverSpan = TimeSpan.FromTicks(SetupManager.ServerTime.Ticks - missionStartTime);
        TimeSpan refreshSpan = TimeSpan.FromHours(refreshTime);
        // Time left until the next refresh, using the start re-read from prefs. When it is zero or
        // negative a refresh is attempted, but the span returned is the one computed before it.
        TimeSpan NextMissionTime = refreshSpan - serverSpan;

        if (NextMissionTime.TotalSeconds <= 0)
        {
            UpdateTrackMissionTime();
        }

        return NextMissionTime;
    }
}
