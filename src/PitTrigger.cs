using UnityEngine;

/// <summary>
/// A pit checkpoint trigger. Driving into the pit itself is done by CarControl_Player (lane 0 at
/// the open entrance) and SplineCar (the pit phases), which also counts the pit stop and its lap
/// when the car rejoins.
/// </summary>
public class PitTrigger : MonoBehaviour
{
    public void SetEntrance(bool value)
    {
    }

    public void SetExit(bool value)
    {
    }
}
