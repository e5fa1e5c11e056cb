using UnityEngine;

/// <summary>
/// Drafting: the traffic car the player follows closest in its lane gives an effect that grows as
/// the gap shrinks. bestEffect is 0 while nothing is drafted.
/// </summary>
public class SlipStreamEffect : MonoBehaviour
{
	public static float bestEffect;

	/// <summary>
	/// The effect at a gap of zero; it falls to 0 at range.
	/// </summary>
	public float maxEffect = 0.3f;
	public float range = 40f;

	Transform best;

	/// <summary>
	/// Called every frame by each car ahead of the player in its lane; the nearest one wins.
	/// </summary>
	public void SetBest(Transform car)
	{
		if (best == null || car.position.z < best.position.z)
			best = car;
	}

	public void ClearBest(Transform car)
	{
		if (best == car)
			best = null;
	}

	void Update()
	{
		bestEffect = 0f;
		if (best != null)
		{
			float gap = best.position.z - GameMode.Instance.car.transform.position.z;
			if (gap > 0f && gap < range)
				bestEffect = maxEffect * (1f - gap / range);
		}
	}

	void OnDestroy()
	{
		bestEffect = 0f;
	}
}
