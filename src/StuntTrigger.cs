using UnityEngine;

/// <summary>
/// One of the player car's hit zones (under "HitTriggers"); owner is the traffic car it last
/// belonged to.
/// </summary>
public class StuntTrigger : MonoBehaviour
{
    [HideInInspector]
    public CarControl owner;

    /// <summary>
    /// The player hit owner: a car still under control spins out, the impact flings it up out of the
    /// player's way (so one hit is one contact), the hit is counted, and the player's car takes one
    /// hit of damage.
    /// </summary>
    public void StuntDone(float impactForce, Vector3 point, CarEngineSound sound, Vector3 impactDirection, Vector3 normal)
    {
        CarPhysics car = owner.GetComponent<CarPhysics>();
        if (owner.enabled)
            car.Crash(Mathf.Sign(impactDirection.x));
        car.GetBody().AddForce(Vector3.up * impactForce, ForceMode.Impulse);
        GameMode.Instance.raceStats.hits++;
        GameMode.Instance.tuning.ApplyDamage(1f);
    }
}
