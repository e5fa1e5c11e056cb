/*
 * Drives the AI traffic cars along the racing lanes. Each car's top speed depends on its lane,
 * from maxSpeed in lane 0 down to minSpeed in the last lane. Each Update does several jobs. The
 * collider is switched on only near the player or near accident cars. Time-to-contact estimates
 * decide whether to dodge the closest accident car or brake. The overtake reward and the
 * slipstream target are updated. The car then steers toward its lane with a small random in-lane
 * offset. Cars in lane 0 are removed through the spawn manager when they would block the player's
 * pit entry or exit. The player's lane is compared here with an offset of one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;



[System.Serializable]
public class CarControl_Traffic : CarControl
{
	public SlipStreamEffect SlipStream { get; private set; }

	public Collider carCollider;

	private CarPhysics carPhisics;

	private const float playerCarCollisonDistance = 20;

	public override List<LaneSetup> lanes
	{
		get { return GameMode.Instance.racingLanes; }
	}

	protected override void Awake()
	{
		base.Awake();

		// Random.Range with ints excludes the top value, so the suffix is 100 to 998.
		gameObject.name  = gameObject.name + " #" + UnityEngine.Random.Range(100, 999);

		steeringSharpness = 0.01f;

		carCollider = GetComponent<Collider>();
		carPhisics  = this.gameObject.GetComponent<CarPhysics>();
	}

	protected override void OnDestroy()
	{
		if (GameMode.Instance != null)
			GameMode.Instance.slipstreamManager.ClearBest(transform);

		base.OnDestroy();
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (GameMode.Instance.state == GameMode.eState.outro)
		{
			this.enabled = false;
		}

		if ((collision != null) && collision.gameObject.name.Contains("Enemycar"))
		{
			if (Vector3.Distance(ph.carSound.transform.position, Camera.main.transform.position) > 100f)
				return;

			Vector3 point = Vector3.zero;
			foreach (ContactPoint p in collision.contacts)
			{
				point += p.point;
			}

			point /= collision.contacts.Length;

			Vector3 impactDirection = point - transform.position;
		}
	}

	protected override void Start()
	{
		base.Start();

		// Setting currentLane to -1 makes carChangedLane see a change, so topSpeed is always set
		// from the starting lane.
		currentLane = -1;
		originalLane = GetClosestLane(transform.position.x);
		desiredLane = originalLane;

		carChangedLane(originalLane);
		carPhisics.InstantSpeed(ph.topSpeed);
	}

	public void carChangedLane(int newLane)
	{
		if (currentLane != newLane)
		{
			ph.topSpeed = getLaneSpeed(newLane);
			currentLane = newLane;
		}
	}

	private float getLaneSpeed(int lane)
	{
		TrafficCarParams carParams = this.gameObject.GetComponent<TrafficCarParams>();
		// Lane 0 gets maxSpeed and the last lane gets minSpeed. With four lanes, lane 1 uses the
		// factor 1 - 1/3, so minSpeed 20 and maxSpeed 30 give about 26.7.
		return Mathf.Lerp(carParams.minSpeed, carParams.maxSpeed, 1.0f - Mathf.Clamp01((float)lane / (float)(lanes.Count - 1)));
	}

	/// <summary>
	/// Update switches the collider off at a distance, and this puts it back on when the component
	/// is disabled.
	/// </summary>
	public void OnDisable()
	{
		carCollider.enabled = true;
	}

	protected override void Update()
	{
		float playerCarPositionZ = GameMode.Instance.car.transform.position.z;

		//------------
		// Collider
		//------------
		float objDist   = Mathf.Abs(this.gameObject.transform.position.z - playerCarPositionZ);
		float playerVel = GameMode.Instance.car.GetBody().velocity.z;


		// Within 20 units along z of the player, the collider is on unless the player is in pit
		// mode. Beyond 20 it is off, and at exactly 20 it is left unchanged.
		if (carCollider.enabled == false && objDist < playerCarCollisonDistance)
		{
			carCollider.enabled = !GameMode.Instance.carcontrol.GetPitmode();
		}
		else if (carCollider.enabled && objDist > playerCarCollisonDistance)
		{
			carCollider.enabled = false;
		}

        // Being near any accident car forces the collider on, even after the distance test above
        // switched it off.
        for (int i = 0; i < GameMode.Instance.accident_cars.Count; i++)
                {
                	var dist = GameMode.Instance.accident_cars[i].transform.position.z - transform.position.z;
                	if (Mathf.Abs(dist) < playerCarCollisonDistance)
                    {
						carCollider.enabled = true;
					}
				}


		if (GameMode.Instance.closestAccidentCar)
		{
			var dist = GameMode.Instance.closestAccidentCar.transform.position.z - transform.position.z;
			if (Mathf.Abs(dist) < playerCarCollisonDistance)
			{
				carCollider.enabled = true;
			}

			// Only an accident car that is ahead, or at most 25 units behind, is handled. In each
			// branch, time is how many seconds until the player is 10 units behind this car, and
			// accidentTime is how many seconds until this car reaches the accident car. For
			// example, 30 units apart at speeds of 20 and 5 gives 2 seconds.
			if (GameMode.Instance.escapeLane == 2)
			{
				if (dist > -25f)
				{
					dist = Mathf.Abs(dist);
					if (currentLane == GameMode.Instance.escapeLane)
					{
						float velDif;
						float playerDist;
						float time;
						float accidentTime;

						velDif = playerVel - ph.GetBody().velocity.z;
						playerDist = transform.position.z - GameMode.Instance.car.transform.position.z - 10;
						time = playerDist / velDif;
						accidentTime = dist / (ph.GetBody().velocity.z - GameMode.Instance.closestAccidentCar.GetBody().velocity.z);

						if (accidentTime > 0 && accidentTime <= 2f
							&& time <= 2f && time > 0.5f)
						{
							if (GameMode.Instance.carcontrol.currentLane == 3)
							{
								// The sign of the x difference makes the car dodge away from the
								// accident car's side.
								ph.Avoid(Mathf.Sign(transform.position.x - GameMode.Instance.closestAccidentCar.transform.position.x));
							}
							else if (accidentTime <= 1f)
							{
								ph.Avoid(Mathf.Sign(transform.position.x - GameMode.Instance.closestAccidentCar.transform.position.x));
							}
						}
					} // currentlane == escapelane

					// A lane-1 car dodges left when the player is in lane 2 and about to pass.
					// Otherwise, unless the player is in the lane just after it, it brakes when
					// the player is within 1 second of reaching it and the accident is within 3
					// seconds.
					if (currentLane == 1)
					{
						float velDif;
						float playerDist;
						float time;
						float accidentTime;

						velDif = playerVel - ph.GetBody().velocity.z;
						playerDist = transform.position.z - GameMode.Instance.car.transform.position.z - 10;
						time = playerDist / velDif;
						accidentTime = dist / (ph.GetBody().velocity.z - GameMode.Instance.closestAccidentCar.GetBody().velocity.z);

						// if player close enough to avoid accident, then don't slow down
						if (accidentTime > 0 && accidentTime <= 2f
							&& time <= 2f && time > 1f)
						{
							if (GameMode.Instance.carcontrol.currentLane == 2)
							{
								ph.Avoid(-1);
							}
						}
						else if (GameMode.Instance.carcontrol.currentLane - 1 != currentLane)
						{
							playerDist = transform.position.z - GameMode.Instance.car.transform.position.z;
							time = playerDist / velDif;

							if (accidentTime > 0 && accidentTime <= 3f
								&& time < 1f && time > -0.5f)
							{
								ph.SlowDown(-0.3f);
							}
						}
					}
				} // dist
			}
			else if (GameMode.Instance.escapeLane == 0)
			{
				if (dist > -25f && currentLane == GameMode.Instance.escapeLane)
				{
					dist = Mathf.Abs(dist);

					float velDif;
					float playerDist;
					float time;
					float accidentTime;
					velDif = playerVel - ph.GetBody().velocity.z;
					playerDist = transform.position.z - GameMode.Instance.car.transform.position.z - 10;
					time = playerDist / velDif;
					accidentTime = dist / (ph.GetBody().velocity.z - GameMode.Instance.closestAccidentCar.GetBody().velocity.z);

					if (accidentTime > 0 && accidentTime <= 2f
						&& time <= 2f && time > 0.5f)
					{
						if (GameMode.Instance.carcontrol.currentLane == 1)
						{
							ph.Avoid(Mathf.Sign(transform.position.x - GameMode.Instance.car.transform.position.x));
						}
						else if (GameMode.Instance.carcontrol.currentLane == 2)
						{
							ph.Avoid(-1);
						}
						else
						{
							ph.Avoid(UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
						}
					}
					else if (GameMode.Instance.escapeLane == 0 && GameMode.Instance.carcontrol.currentLane - 1 != currentLane)
					{
						// The 10-unit margin is dropped here, so this timing measures reaching the
						// car itself.
						playerDist = transform.position.z - GameMode.Instance.car.transform.position.z;
						time = playerDist / velDif;

						if (accidentTime > 0 && accidentTime <= 3f
							&& time < 0.5f && time > -0.5f)
						{
							ph.SlowDown(-0.2f);
						}
					}
				} // dist
			}
			else
			{
				if (dist > -25f && currentLane == GameMode.Instance.escapeLane)
				{
					dist = Mathf.Abs(dist);

					float velDif;
					float playerDist;
					float time;
					float accidentTime;

					velDif = playerVel - ph.GetBody().velocity.z;
					playerDist = transform.position.z - GameMode.Instance.car.transform.position.z - 10;

					time = playerDist / velDif;
					accidentTime = dist / (ph.GetBody().velocity.z - GameMode.Instance.closestAccidentCar.GetBody().velocity.z);

					if (accidentTime > 0 && accidentTime <= 2f
						&& time <= 2f && time > 0.5f)
					{
						// For other escape lanes, only a car in the escape lane dodges, and never
						// toward the accident car.
						ph.Avoid(Mathf.Sign(transform.position.x - GameMode.Instance.closestAccidentCar.transform.position.x));
					}
				}
			}
		}


		if (objDist < 10f)
		{
			// The overtake check runs only within 10 units along z of the player.
			CheckOvertake(playerCarPositionZ);
		}
		
		if (this != GameMode.Instance.carcontrol)
		{
			// slipstream
			if (transform.position.z < GameMode.Instance.car.transform.position.z || 
				(currentLane + 1 != GameMode.Instance.carcontrol.currentLane))
			{
				GameMode.Instance.slipstreamManager.ClearBest(transform);
			}
			else if (currentLane + 1 == GameMode.Instance.carcontrol.currentLane)
			{
				GameMode.Instance.slipstreamManager.SetBest(transform);
			}
		}

		base.Update();

		// influence parameters
		float dt               = 0.01f;
		float r                = 0.3f;

		// With a chance of about 1% per frame, a new in-lane offset between -0.3 and 0.3 is drawn.
		if (UnityEngine.Random.value < dt) inlaneoffset = UnityEngine.Random.Range(-r, r);

		float laneOffset       = (desiredLaneInfo.position + inlaneoffset - transform.position.x);
		float clampedLaneError = Mathf.Clamp(laneOffset * 2, -5, 5);
		// Twice the lateral error, clamped to plus or minus 5, is followed slowly. At 50 fps the
		// blend factor is 0.01 per frame.
		turning                = Mathf.Lerp(turning, clampedLaneError, steeringSharpness * Time.deltaTime / 0.02f);

		if (currentLane == 0)
		{
			if (GameMode.Instance.carcontrol.GetPitmode())
			{
				CheckPIT();
			}

			CheckPitEnter();
		}
	}

	private void CheckPIT()
	{
		// The pit checks do nothing unless the next pit activation lap is at most one lap ahead.
		if ((SplineModePIT.Instance.GetNextPitActivationLap() - GameMode.Instance.lap) > 1)
			return;

		float pitOutDist = GameMode.Instance.splinecar.GetPitOutDistance();
		float playerDist = GameMode.Instance.car.transform.position.z + pitOutDist;

		if (pitOutDist < 0f)
		{
			return;
		}

		// This projects where this car will be when the player has covered pitOutDist. At half the
		// player's top speed it covers half as much, so 200 becomes 100. A car that ends up 50
		// behind to 25 ahead of the player's exit point is removed.
		float dist = transform.position.z + (this.ph.topSpeed * pitOutDist) / GameMode.Instance.car.topSpeed;
		if ((dist > playerDist - 50f) && (dist < playerDist + 25f))
		{
			GameMode.Instance.spawnManager.removeObject(ph);
		}
	}

	private void CheckPitEnter()
	{
		float playerDist = transform.position.z - GameMode.Instance.car.transform.position.z;
		if (playerDist < 0f)
		{
			return;
		}

		// Skipped when the first pit checkpoint is inactive on a spline longer than 1000.
		if ((!SplineModePIT.Instance.firstCheckpoint.gameObject.activeSelf) && SplineCreator.Instance.spline.Length > 1000)
			return;

		if ((SplineModePIT.Instance.GetNextPitActivationLap() - GameMode.Instance.lap) > 1)
			return;

		float pitPhysicalPositionZ = SplineModePIT.Instance.GetNextPitDist();

		// The time until the player reaches this car gives the point where this car will be
		// passed. A car that will be passed from 300 before to 50 after the pit position is
		// removed. Only cars ahead of the player get here.
		float timeToCrossPitPhysicalPosition = playerDist / (GameMode.Instance.car.GetBody().velocity.z - ph.GetBody().velocity.z);
		float pitPhysicalPositionTravelDist = ph.GetBody().velocity.z * timeToCrossPitPhysicalPosition;
		float dist = GameMode.Instance.car.transform.position.z + playerDist + pitPhysicalPositionTravelDist;

		// the traffic car should disappear when player enters PIT
		if ((dist > pitPhysicalPositionZ - 300f) && (dist < pitPhysicalPositionZ + 50f))
		{
			GameMode.Instance.spawnManager.removeObject(ph);
		}
	}

	private void CheckOvertake(float playerCarPositionZ)
	{
		// Each car rewards at most one overtake, and none once it has been near-missed. The stats
		// count and the four traffic achievement steps need a non-negative milestone and the
		// player not in pit mode.
		if (!overtaken && playerCarPositionZ >= transform.position.z)
		{
			if (!nearmissed)
			{
				overtaken = true;
				GameMode.Instance.giveLootByMilestone(new Loot(GameMode.Instance.LOOT_OVERTAKE, 0f));

				if (GameMode.Instance.currentMileStone >= 0 && !GameMode.Instance.carcontrol.GetPitmode())
				{
					GameMode.Instance.raceStats.overtakes++;

					SocialManager.Instance.AchievementSetActualStep("Light Traffic", 1);
					SocialManager.Instance.AchievementSetActualStep("Medium Traffic", 1);
					SocialManager.Instance.AchievementSetActualStep("Dense Traffic", 1);
					SocialManager.Instance.AchievementSetActualStep("Heavy Traffic", 1);
				}
			}
		}
	}

	private Vector3 modifyLootPosition(Vector3 position)
	{
		position.z += 2.5f;
		position.x += 1.0f * Mathf.Sign(gameObject.transform.position.x - position.x);

		return position;
	}
}
