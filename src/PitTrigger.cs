using UnityEngine;

/// <summary>
/// A pit checkpoint trigger, marked as entrance or exit. Driving into the pit itself is done by
/// CarControl_Player (lane 0 at the open entrance) and SplineCar (the pit phases); the entrance
/// trigger counts the pit stop when the player's car leaves it while in the pit.
/// </summary>
public class PitTrigger : MonoBehaviour
{
    private bool entrance;
    private bool exit;

    public void SetEntrance(bool value)
    {
        entrance = value;
    }

    public void SetExit(bool value)
    {
        exit = value;
    }

    private void OnTriggerExit(Collider other)
    {
        if (entrance && GameMode.Instance != null && CarPhysics.DigOut(other.gameObject) == GameMode.Instance.car && GameMode.Instance.carcontrol.GetPit())
            GameMode.Instance.raceStats.pit_lane_used++;
    }
}
