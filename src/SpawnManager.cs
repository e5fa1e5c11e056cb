using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps traffic in every racing lane ahead of the player and brings the pickups round, removes
/// what falls behind, and drives the physics of the traffic cars.
/// </summary>
public class SpawnManager : MonoBehaviour
{
	public static SpawnManager Instance;

	public List<Texture> enemyTexturesChevrolet;
	public List<Texture> enemyTexturesFord;
	public List<Texture> enemyTexturesToyota;
	/// <summary>
	/// One pickup per reward type; each is made once and reused.
	/// </summary>
	public List<PickupItem> pickupPrefabs;

	/// <summary>
	/// Traffic is kept ahead as far as the player meets it within the time it takes to close
	/// spawnDistance on the fastest lane, never appears closer than minAhead, keeps one to two
	/// carGap between cars of a lane, and goes once removeDistance behind. No car is put where the
	/// player would meet cars of all the other lanes within passTime of it (the time to cross the
	/// road between them, two lane changes and a car's length before and after, with room to spare).
	/// </summary>
	public float spawnDistance = 400f;
	public float minAhead = 60f;
	public float carGap = 40f;
	public float removeDistance = 50f;
	public float passTime = 2f;
	/// <summary>
	/// Yards from one pickup of a type to the next; the first ones come pickupYards apart.
	/// </summary>
	public float pickupYards = 1500f;

	[HideInInspector] public List<CarPhysics> traffic = new List<CarPhysics>();
	readonly Dictionary<int, float> laneGaps = new Dictionary<int, float>();
	readonly List<PickupItem> pickups = new List<PickupItem>();
	readonly List<float> nextPickupYard = new List<float>();

	void Awake()
	{
		Instance = this;
		foreach (PickupItem prefab in pickupPrefabs)
		{
			pickups.Add(null);
			nextPickupYard.Add(pickupYards * pickups.Count);
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Update()
	{
		traffic.RemoveAll(car => car == null);
		float playerZ = GameMode.Instance.car.transform.position.z;
		for (int i = traffic.Count - 1; i >= 0; i--)
		{
			if (traffic[i].transform.position.z < playerZ - removeDistance)
				removeObject(traffic[i]);
		}
		FillLanes(playerZ);
		SpawnPickups(playerZ);

		foreach (CarPhysics car in traffic)
		{
			car.Physics_Update();
		}
	}

	void FixedUpdate()
	{
		foreach (CarPhysics car in traffic)
		{
			car.Physics_FixedUpdate();
		}
	}

	/// <summary>
	/// Adds at most one car a frame: of the lanes' next cars, the one the player meets first, once
	/// it is met within the time it takes to close spawnDistance on the fastest lane (so the lanes
	/// are filled in the order their cars are met, and none appears nearer than spawnDistance). A
	/// lane's next car comes at its next gap behind the furthest one of the lane (drawn once, so it
	/// is not drawn again each frame until a short one fits), or further on while it would close
	/// the road. Lanes are read from x, because a new car sets its lane only in Start.
	/// </summary>
	void FillLanes(float playerZ)
	{
		int next = -1;
		float nextTime = spawnDistance / Closing(0);
		for (int lane = 0; lane < GameMode.Instance.racingLanes.Count; lane++)
		{
			float last = playerZ + minAhead - carGap;
			foreach (CarPhysics car in traffic)
			{
				if (car.carControl.GetClosestLane(car.transform.position.x) == lane)
					last = Mathf.Max(last, car.transform.position.z);
			}
			float gap;
			if (!laneGaps.TryGetValue(lane, out gap))
				gap = laneGaps[lane] = carGap * Random.Range(1f, 2f);
			float t = (last + gap - playerZ) / Closing(lane);
			while (t < nextTime && ClosesRoad(lane, t, playerZ))
				t += 0.1f;
			if (t < nextTime)
			{
				next = lane;
				nextTime = t;
			}
		}
		if (next < 0)
			return;
		laneGaps.Remove(next);
		List<GameObject> opponents = GameMode.Instance.itemPrefabs.opponents;
		Vector3 position = new Vector3(GameMode.Instance.racingLanes[next].position, 0f, playerZ + nextTime * Closing(next));
		GameObject go = Instantiate(opponents[Random.Range(0, opponents.Count)], position, Quaternion.identity);
		Paint(go);
		traffic.Add(go.GetComponent<CarPhysics>());
	}

	/// <summary>
	/// How fast the player, at its base speed, closes in on the cars of a lane. Lanes run at their
	/// own speeds, so cars of different lanes drift apart: they are compared by when the player
	/// meets them, (z - playerZ) / Closing(lane) seconds from now.
	/// </summary>
	float Closing(int lane)
	{
		TrafficCarParams speeds = GameMode.Instance.itemPrefabs.opponents[0].GetComponent<TrafficCarParams>();
		return TuningManager.Instance.baseSpeed - Mathf.Lerp(speeds.minSpeed, speeds.maxSpeed, 1f - (float)lane / (GameMode.Instance.racingLanes.Count - 1));
	}

	/// <summary>
	/// Whether every other lane has a car that the player meets within passTime of time t.
	/// </summary>
	bool ClosesRoad(int lane, float t, float playerZ)
	{
		for (int other = 0; other < GameMode.Instance.racingLanes.Count; other++)
		{
			float closing = Closing(other);
			if (other != lane && !traffic.Exists(car => car.carControl.GetClosestLane(car.transform.position.x) == other
				&& Mathf.Abs((car.transform.position.z - playerZ) / closing - t) < passTime))
				return false;
		}
		return true;
	}

	/// <summary>
	/// The vinyl is picked from the list of the brand in the car's name; Toyota is the default.
	/// </summary>
	void Paint(GameObject go)
	{
		CarPaint paint = go.GetComponent<CarPaint>();
		if (paint == null)
			return;
		List<Texture> textures = go.name.Contains("Chevrolet") ? enemyTexturesChevrolet : go.name.Contains("Ford") ? enemyTexturesFord : enemyTexturesToyota;
		Texture texture = textures[Random.Range(0, textures.Count)];
		foreach (Renderer body in paint.bodyRender)
		{
			foreach (Material material in body.materials)
			{
				material.SetTexture("_VinylTex", texture);
			}
		}
	}

	/// <summary>
	/// A pickup that is due and not on the road is put spawnDistance ahead in a random lane. The
	/// next one of its type is due pickupYards later, or that far after it is collected.
	/// </summary>
	void SpawnPickups(float playerZ)
	{
		if (GameMode.Instance.state != GameMode.eState.ingame || GameMode.Instance.gameOverReasonTemp != GameMode.eGameOverReason.None)
			return;
		float yards = GameMode.Instance.raceStats.YardDistance;
		for (int i = 0; i < pickupPrefabs.Count; i++)
		{
			if (yards < nextPickupYard[i] || (pickups[i] != null && pickups[i].gameObject.activeSelf))
				continue;
			List<LaneSetup> lanes = GameMode.Instance.racingLanes;
			Vector3 position = new Vector3(lanes[Random.Range(0, lanes.Count)].position, 0f, playerZ + spawnDistance);
			if (pickups[i] == null)
			{
				pickups[i] = Instantiate(pickupPrefabs[i], position, Quaternion.identity);
			}
			else
			{
				pickups[i].transform.position = position;
				pickups[i].gameObject.SetActive(true);
			}
			nextPickupYard[i] = yards + pickupYards;
		}
	}

	public void IncreasePickupItemYard(eRewardType type)
	{
		for (int i = 0; i < pickupPrefabs.Count; i++)
		{
			if (pickupPrefabs[i].myRewardType == type)
				nextPickupYard[i] = GameMode.Instance.raceStats.YardDistance + pickupYards;
		}
	}

	/// <summary>
	/// Shows or hides the traffic (and the pickups with it when asked) with their rendered bodies.
	/// </summary>
	public void ActivateAll(bool active, bool includePickups)
	{
		foreach (CarPhysics car in traffic)
		{
			car.gameObject.SetActive(active);
			car.splineCar.getObject().SetActive(active);
		}
		if (includePickups)
		{
			foreach (PickupItem pickup in pickups)
			{
				if (pickup != null)
					pickup.gameObject.SetActive(active);
			}
		}
	}

	public void removeObject(CarPhysics car)
	{
		traffic.Remove(car);
		Destroy(car.gameObject);
	}

	/// <summary>
	/// Follows the player being moved back, so everything keeps its place relative to it.
	/// </summary>
	public void Transport(Vector3 shift)
	{
		foreach (CarPhysics car in traffic)
		{
			car.transform.position -= shift;
		}
		foreach (PickupItem pickup in pickups)
		{
			if (pickup != null)
				pickup.transform.position -= shift;
		}
	}

	/// <summary>
	/// The nearest traffic car ahead of the player in a racing lane, or null.
	/// </summary>
	public CarPhysics GetClosestInlane(int lane)
	{
		float playerZ = GameMode.Instance.car.transform.position.z;
		CarPhysics closest = null;
		foreach (CarPhysics car in traffic)
		{
			float z = car.transform.position.z;
			if (car.carControl.currentLane == lane && z >= playerZ && (closest == null || z < closest.transform.position.z))
				closest = car;
		}
		return closest;
	}
}
