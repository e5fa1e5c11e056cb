using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the crash effects (sparks, fire) per FXType. An effect goes back to the pool when it is
/// disabled, either by its ParticleDisabler or by DisableFX.
/// </summary>
public class CrashManager : MonoBehaviour
{
	public static CrashManager Instance;

	/// <summary>
	/// Indexed by FXType.
	/// </summary>
	public ParticleDisabler[] fxPrefabs;

	readonly Dictionary<FXType, List<ParticleDisabler>> pools = new Dictionary<FXType, List<ParticleDisabler>>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// With a parent the position is local to it. A linked effect stays on the parent, otherwise
	/// it is left at that point in the world. A delayed effect returns to the pool by itself once
	/// its particles are gone; any other one is stopped by its owner.
	/// </summary>
	public ParticleSystem FX(FXType type, Vector3 position, Rigidbody rb, Transform parent, bool isDelay = false, bool isLinked = false)
	{
		ParticleDisabler fx = Get(type);
		fx.transform.SetParent(parent, false);
		if (parent != null)
			fx.transform.localPosition = position;
		else
			fx.transform.position = position;
		if (!isLinked)
			fx.transform.SetParent(null, true);
		fx.rb = rb;
		fx.deactivate = isDelay;
		fx.gameObject.SetActive(true);
		fx.PlayFX();
		return fx.GetComponent<ParticleSystem>();
	}

	ParticleDisabler Get(FXType type)
	{
		List<ParticleDisabler> pool;
		if (!pools.TryGetValue(type, out pool))
			pools[type] = pool = new List<ParticleDisabler>();
		pool.RemoveAll(fx => fx == null);
		foreach (ParticleDisabler fx in pool)
		{
			if (!fx.gameObject.activeSelf)
				return fx;
		}
		ParticleDisabler made = Instantiate(fxPrefabs[(int)type], transform);
		pool.Add(made);
		return made;
	}

	/// <summary>
	/// Stops emitting; the effect returns to the pool once its last particles are gone.
	/// </summary>
	public void StopDiasabler(ParticleSystem ps)
	{
		ParticleDisabler fx = ps.GetComponent<ParticleDisabler>();
		fx.StopPS();
		fx.deactivate = true;
	}

	public void DisableFX(ParticleSystem ps)
	{
		ps.Stop();
		ps.transform.SetParent(transform, false);
		ps.gameObject.SetActive(false);
	}
}
