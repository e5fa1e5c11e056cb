using UnityEngine;

/// <summary>
/// A trigger around the player's car. A traffic car still under control that comes this close,
/// not yet hit, passed or counted, is a near miss: it is counted, pays the overtake loot in place of
/// the overtake (near-missed cars never count as overtaken) and raises nearmissFeedback.
/// </summary>
public class NearMissTrigger : MonoBehaviour
{
    public delegate void NearmissFeedback();
    public static NearmissFeedback nearmissFeedback;

    private void OnTriggerEnter(Collider other)
    {
        CarControl_Traffic car = other.GetComponentInParent<CarControl_Traffic>();
        if (car == null || !car.enabled || car.nearmissed || car.overtaken || GameMode.Instance.state != GameMode.eState.ingame)
            return;

        car.nearmissed = true;
        GameMode.Instance.raceStats.nearmiss++;
        GameMode.Instance.giveLootByMilestone(new Loot(GameMode.Instance.LOOT_OVERTAKE, 0f));
        if (nearmissFeedback != null)
            nearmissFeedback();
    }
}
