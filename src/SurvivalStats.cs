using System;
using Protection;

/// <summary>
/// Distances and counters of one race (GameMode.raceStats). The profile keeps the best race's
/// yard distance in one of these (survivalBest).
/// </summary>
[Serializable]
public class SurvivalStats
{
    /// <summary>Distance driven, in world units.</summary>
    public float distance;
    public float YardDistance;
    /// <summary>Yards added in the current frame.</summary>
    public float YardDistanceDelta;
    public float coins;
    public int overtakes;
    public int nearmiss;
    public int laneswitches;
    public int hits;
    public int pit_lane_used;

    public void Load(string key)
    {
        YardDistance = ProtectedPlayerPrefs.GetFloat(key, 0);
    }

    public void Save(string key)
    {
        ProtectedPlayerPrefs.SetValue(key, YardDistance);
    }
}
