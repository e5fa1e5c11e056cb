/*
 * Tracks whether a Player-layer collider is inside this trigger and sets hpChange to the tuning's
 * damageState on entry.
 */
using UnityEngine;

public class AccidentCollider : MonoBehaviour
{
	public bool inCollider;

	public float hpChange;

	private void OnTriggerEnter(Collider other)
	{
		if (!inCollider && other.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			inCollider = true;
			hpChange = GameMode.Instance.tuning.damageState;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (inCollider && other.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			inCollider = false;
			// Subtracting on exit returns hpChange to zero if nothing else changed it while the
			// player was inside.
			hpChange -= GameMode.Instance.tuning.damageState;
		}
	}
}
