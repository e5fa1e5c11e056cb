using System;
using Protection;

/// <summary>
/// The state of one crate slot: 0 small, 1 medium, 2 large. A filled crate opens for free once
/// Timer has passed since startTime (server ticks).
/// </summary>
public class Crate
{
    private string key;

    public bool crateEmpty = true;
    public long startTime;
    public TimeSpan Timer;
    /// <summary>
    /// Time left as a DateTime counted from tick 0 (read as a countdown), refreshed by UpdateTime.
    /// </summary>
    public DateTime crateTime;

    public Crate(int index)
    {
        key = "Crate" + index;
    }

    public bool CrateAvailable
    {
        get { return !crateEmpty && SetupManager.ServerTime.Ticks >= startTime + Timer.Ticks; }
    }

    public void UpdateTime()
    {
        crateTime = new DateTime(Math.Max(0, startTime + Timer.Ticks - SetupManager.ServerTime.Ticks));
    }

    public void Load()
    {
        crateEmpty = ProtectedPlayerPrefs.GetBool(key + " empty", true);
        startTime = ProtectedPlayerPrefs.GetLong(key + " start", 0);
        Timer = new TimeSpan(ProtectedPlayerPrefs.GetLong(key + " timer", 0));
        UpdateTime();
    }

    public void Save()
    {
        ProtectedPlayerPrefs.SetBool(key + " empty", crateEmpty);
        ProtectedPlayerPrefs.SetValue(key + " start", startTime);
        ProtectedPlayerPrefs.SetValue(key + " timer", Timer.Ticks);
    }
}
