/*
 * The player's car. Swipes and screen touches become Left/Right entries in a queue of at most two.
 * updateInput runs one entry only once the previous lane change has finished, and
 * TurnLeft/TurnRight clamp the target lane between minLane and the last lane. While the pit
 * checkpoint is active, Update lowers minLane to 0 near the pit entry and starts the pit-mode
 * crossfade once the car has settled in lane 0. FixedUpdate turns the lateral error into a
 * smoothed turning value and eases the top speed toward a SlowDown target. Collisions with other
 * cars are passed to the child StuntTriggers.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarControl_Player : CarControl
{
	private int contactsBeforeHitSound;

	/// <summary>
	/// The range from which the number of skipped first contacts before the next hit-sound roll is
	/// drawn.
	/// </summary>
	private Vector2 maxColl = new Vector2(5, 10);

	[NonSerialized] protected List<StuntTrigger> allStuntTriggers = new List<StuntTrigger>();

	public override List<LaneSetup> lanes
	{
		get { return GameMode.Instance.allLanes; }
	}

	enum InputDirection
	{
		Left,
		Right
	}

	private Queue<InputDirection> inputQueue = new Queue<InputDirection>();

	private bool                         controlEnabled;

	private float slowDownTo = -1;

	private GameObject checkPoint;

	private int minLane = 1;

	private float pitspeed = 50f;

	private Vector3 pit_dir = new Vector3(0, 0, 1);

	private Vector3 pit_dir_goal = new Vector3(0, 0, 1);

	private float fixedDeltaTime = 0.01f;

	protected override void Awake()
	{
		base.Awake();
		allStuntTriggers = new List<StuntTrigger>(gameObject.transform.Find("HitTriggers").GetComponentsInChildren<StuntTrigger>());

		fixedDeltaTime = Time.fixedDeltaTime;
	}

	protected override void Start()
	{
		base.Start();

		if (Gestures.Instance != null)
		{
			Gestures.Instance.EvtOnSwipeLeft += EvtOnSwipeLeft;
			Gestures.Instance.EvtOnSwipeRight += EvtOnSwipeRight;
			Gestures.Instance.EvtOnTouch += EvtOnTouch;
		}
	}

	/* The player's car hit an enemy car, potential stunt here */
	public void OnCollisionEnter(Collision collision)
	{
		// Enemy-car contacts count during play, and any contact with a CarPhysics owner counts
		// once the game is out of the ingame state.
		if ((collision != null) && (collision.gameObject.name.Contains("Enemycar") || (GameMode.Instance.state != GameMode.eState.ingame)))
		{
			CarPhysics ownerDamage = CarPhysics.DigOut(collision.gameObject);
			if (ownerDamage == null)
				return;

			Vector3 point  = Vector3.zero;
			Vector3 normal = Vector3.zero;
			foreach (ContactPoint p in collision.contacts)
			{
				point += p.point;
				normal += p.normal;
				if (p.Equals(collision.contacts[0]))
				{
					if (contactsBeforeHitSound > 0)
					{
						contactsBeforeHitSound -= 1;
					}
					else
					{
						if (UnityEngine.Random.value < 0.2f)
							SoundManager.Play(SfxArrayEnum.Spot_Hit);
						// Random.Range with floats is inclusive, so after truncation the countdown
						// is 5 to 10 contacts.
						contactsBeforeHitSound = (int)UnityEngine.Random.Range(maxColl.x, maxColl.y);
					}
				}
			}

			point /= collision.contacts.Length;
			normal /= collision.contacts.Length;

			// The player's own mass is weighted four times. With masses 1000 and 1200 and a
			// relative speed of 10, the force is (4000 + 1200) * 10 = 52000.
			float impactForce = (ph.GetComponent<Rigidbody>().mass * 4 + ownerDamage.GetComponent<Rigidbody>().mass) * collision.relativeVelocity.magnitude;

			Vector3 impactDirection = point - transform.position;

			bool found = false;

			// A trigger already bound to the hit car is reused. A disabled car that is avoiding
			// gives a stunt unless the player is crashing, smoking or in the lane just after the
			// escape lane. An enabled car gives a stunt, or is disabled if the player is crashing
			// or smoking.
			foreach (StuntTrigger tr in allStuntTriggers)
			{
				if (tr.owner && tr.owner.gameObject == collision.gameObject)
				{
					if (!tr.owner.enabled && tr.owner.GetComponent<CarPhysics>().IsAvoiding() && !ph.isFinalCrash() && !ph.isSmokingTire() && ((currentLane - 1) != GameMode.Instance.escapeLane))

					{
						tr.StuntDone(impactForce, point, ph.carSound, impactDirection, normal);
					}

					found = true;

					if (tr.owner.enabled)
					{
						if (!ph.isFinalCrash() && !ph.isSmokingTire())
							tr.StuntDone(impactForce, point, ph.carSound, impactDirection, normal);
						else
							tr.owner.enabled = false;
					}

					break;
				}
			}

			// With no matching trigger, the first one is rebound to the hit car, so HitTriggers
			// must hold at least one StuntTrigger.
			if (!found)
			{
				StuntTrigger tr = allStuntTriggers[0];
				tr.owner = ownerDamage.GetComponent<CarControl>();

				if (!tr.owner.enabled && tr.owner.GetComponent<CarPhysics>().IsAvoiding() && !ph.isFinalCrash() && !ph.isSmokingTire() && ((currentLane - 1) != GameMode.Instance.escapeLane))
				{
					tr.StuntDone(impactForce, point, ph.carSound, impactDirection, normal);
				}


				if (tr.owner.enabled && !ph.isFinalCrash() && !ph.isSmokingTire())
					tr.StuntDone(impactForce, point, ph.carSound, impactDirection, normal);
				else
					tr.owner.enabled = false;
			}
		}
	}

	private Vector3 modifyLootPosition(Vector3 position)
	{
		position.z += 2.5f;
		position.x += 1.0f * Mathf.Sign(gameObject.transform.position.x - position.x);
		return position;
	}

	protected void EvtOnSwipeLeft(Gesture g)
	{
		if (!controlEnabled)
		{
			inputQueue.Clear();
			return;
		}

		// Swipes after the second queued entry are dropped.
		if (inputQueue.Count < 2)
		{
			inputQueue.Enqueue(InputDirection.Left);
			updateInput();
		}
	}

	protected void EvtOnSwipeRight(Gesture g)
	{
		if (!controlEnabled)
		{
			inputQueue.Clear();
			return;
		}

		if (inputQueue.Count < 2)
		{
			inputQueue.Enqueue(InputDirection.Right);
			updateInput();
		}
	}

	protected void EvtOnTouch(Gesture g)
	{
		if (!controlEnabled)
		{
			inputQueue.Clear();
			return;
		}

		if (inputQueue.Count >= 2)
		{
			updateInput();
			return;
		}

		// A touch on the left half of the screen queues Left and one on the right half queues
		// Right. While timeScale is 0, neither is queued.
		if (checkLeft(g.start))
		{
			inputQueue.Enqueue(InputDirection.Left);
		}
		else if (checkRight(g.start))
		{
			inputQueue.Enqueue(InputDirection.Right);
		}

		updateInput();
	}

	private bool checkLeft(Vector2 pos)
	{
		return pos.x < Screen.width * 0.5f && Time.timeScale != 0.0f;
	}

	private bool checkRight(Vector2 pos)
	{
		return pos.x >= Screen.width * 0.5f && Time.timeScale != 0.0f;
	}

	public void updateInput()
	{
		if (pitMode || pit)
		{
			inputQueue.Clear();
			return;
		}

		// Only one entry is consumed per call, and none while the car is still heading to another
		// lane.
		if (!laneChangeInProgress() && inputQueue.Count > 0)
			switch (inputQueue.Dequeue())
			{
				case InputDirection.Left:
					TurnLeft();
					break;
				case InputDirection.Right:
					TurnRight();
					break;
			}
	}

	protected override void Update()
	{
		if (!controlEnabled)
			return;

		if (pit || pitMode)
		{
			inputQueue.Clear();
			return;
		}

		if (SplineModePIT.Instance.firstCheckpoint.gameObject.activeSelf)
		{
			var d  = SplineModePIT.Instance.GetPhysicalPitPosition().z + SplineModePIT.Instance.GetPitTriggerLength() * 0.5f - GameMode.Instance.car.transform.position.z;
			// d is how far the middle of the pit trigger is ahead of the car. With the pit at z
			// 1000, a trigger length of 100 and the car at 900, d is 150, which is not below 120,
			// so minLane stays 1.
			minLane = d < (SplineModePIT.Instance.GetPitTriggerLength() + 20) && d > Mathf.Abs(SplineModePIT.Instance.GetPitSignZOffset()) ? 0 : 1;
			// At the lowest allowed lane, the Left entries at the front of the queue are dropped
			// until a Right is at its head or the queue is empty.
			if (inputQueue.Count > 0 && currentLane == minLane)
			{
				var dir = inputQueue.Peek();
				while (dir != InputDirection.Right)
				{
					inputQueue.Dequeue();
					if (inputQueue.Count == 0)
						break;
					dir = inputQueue.Peek();
				}
			}

			if (currentLane == 0 && desiredLane == 0)
				if (!this.GetPit())
					GameMode.Instance.splinecar.SetPitModeCrossfade(true);
		}
		else
		{
			minLane = 1;
		}

		updateInput();

		// A pending SlowDown steers the car toward lane 0.
		if (slowDownTo >= 0)
		{
			desiredLane = minLane = 0;
		}
		// base.Update runs last, so the lane speed cap and lane detection see this frame's target
		// lane. The early returns above also skip it.
		base.Update();
	}

	protected void FixedUpdate()
	{
		// This is half the lateral error to the target lane. Within 2 units it is eased by a
		// cosine with its sign kept: an error of 1 gives 0.5 - 0.5*cos(pi/2) = 0.5, and an error
		// of 2 gives 1. Beyond 2 units it stays clamped at plus or minus 1.
		float lanePos = (desiredLaneInfo.position - transform.position.x) * 0.5f;
		float clamped = Mathf.Clamp(lanePos, -1, 1);
		if (lanePos == clamped)
		{
			clamped = 0.5f - 0.5f * Mathf.Cos(lanePos * Mathf.PI);
			if (lanePos < 0)
				clamped *= -1;
		}

		// With maxTurnAngle 20, this gives 5 + 0.667 * 15 = 15.005. Turning then uses at most
		// 7.001, and the remaining 8.004, scaled by the eased error and the step time, goes into
		// skew.
		float adjustedMaxTurn = 5.0f + 0.667f * (ph.maxTurnAngle - 5.0f);
		float skewLimit       = 7.001f;
		float clampedSkew     = Mathf.Min(adjustedMaxTurn, skewLimit);
			  this.skew       = adjustedMaxTurn - clampedSkew;
			  this.skew = this.skew * clamped * Time.fixedDeltaTime;

		float t = clampedSkew * clamped;
		
		float turnMul = Mathf.Lerp(0.3f, 0.5f, (ph.maxTurnAngle - 5f) / 10f);

		// The Lerp factor rises from 0.3 to 0.5 as maxTurnAngle goes from 5 to 15. It is scaled by
		// the step length over 0.02, so the rate per second stays the same whatever the physics
		// step.
		turning       = Mathf.Lerp(turning, t, turnMul * (Time.fixedDeltaTime / 0.02f));

		if (slowDownTo >= 0f)
		{
			float ts = ph.topSpeed * CarPhysics.speedMultiplier;
			// The speed, in multiplied units, moves 10 per second toward the target. From 100
			// toward 50 with 0.02 steps, that is 0.2 per step, or 5 seconds. If it is below the
			// target, the check below snaps it up at once.
			ts += Mathf.Sign(slowDownTo - ts) * Time.fixedDeltaTime * 10;
			ph.topSpeed =  ph.desiredSpeed = ts / CarPhysics.speedMultiplier;

			if (ts < slowDownTo)
			{
				ph.topSpeed =  ph.desiredSpeed = slowDownTo / CarPhysics.speedMultiplier;
			}
		}
	}

	public void TurnLeft()
	{
		desiredLane = Mathf.Max(currentLane - 1, minLane);

		// The barrier is shown when the clamp stopped the move. From lane 1 with minLane 1, the
		// target stays 1, which is not 0, so it is shown.
		ph.roadController.ShowBarrier(desiredLane != currentLane - 1, LaneChangeDir.left);
	}

	public void TurnRight()
	{
		desiredLane = Mathf.Min(currentLane + 1, lanes.Count - 1);

		ph.roadController.ShowBarrier(desiredLane != currentLane + 1, LaneChangeDir.right);
	}

	public void SetDesiredLane(int lane)
	{
		desiredLane = Mathf.Clamp(lane, 0, lanes.Count - 1);
	}

	public bool laneChangeInProgress()
	{
		return desiredLane != currentLane;
	}

	public void Transport(Vector3 shift)
	{
		if (checkPoint)
		{
			checkPoint.transform.position -= shift;
		}
	}

	public void SlowDown(float speed)
	{
		slowDownTo = speed;
	}

	public bool isSlowingDown()
	{
		return slowDownTo >= 0;
	}

	public void SetControlEnabled(bool value)
	{
		controlEnabled = value;
	}

	private void OnTriggerEnter(Collider other)
	{
		GameItem item = other.GetComponent<GameItem>();
		if (item)
		{
			item.action();
		}
	}
}
