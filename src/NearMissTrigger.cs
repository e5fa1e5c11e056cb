using UnityEngine;

/// <summary>
/// A trigger around the player's car, a little wider than it. A traffic car still under control
/// that comes this close is marked (near-missed cars never count as overtaken); if it leaves again
/// untouched (a hit marks it overtaken) it was a near miss: it is counted, pays the overtake loot
/// in place of the overtake and raises nearmissFeedback.
/// </summary>
public class NearMissTrigger : MonoBehaviour
{
    public delegate void NearmissFeedback();
    public static NearmissFeedback nearmissFeedback;

    private void OnTriggerEnter(Collider other)
    {
        CarControl_Traffic car = other.GetComponentInParent<CarControl_Traffic>();
        if (car != null && car.enabled && !car.overtaken && GameMode.Instance.state == GameMode.eState.ingame)
            car.nearmissed = true;
    }

    private void OnTriggerExit(Collider other)
    {
        CarControl_Traffic car = other.GetComponentInParent<CarControl_Traffic>();
        if (car == null || !car.nearmissed || car.overtaken || GameMode.Instance.state != GameMode.eState.ingame)
            return;

        car.overtaken = true;
        GameMode.Instance.raceStats.nearmiss++;
        GameMode.Instance.giveLootByMilestone(new Loot(GameMode.Instance.LOOT_OVERTAKE, 0f));
        if (nearmissFeedback != null)
            nearmissFeedback();
    }
}
