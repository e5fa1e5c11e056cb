using System;

/// <summary>
/// One lane: its x position and the speed limit on it.
/// </summary>
[Serializable]
public class LaneSetup
{
    public float position;
    public float speedLimit;
}
