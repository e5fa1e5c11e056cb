/*
 * Steers a car between lanes and keeps its speed within the speed limit of the lane it is in.
 * Subclasses supply the lane list through the lanes property. Start snaps the car to the nearest
 * lane and makes that lane its target. After that, each Update caps the desired speed of the
 * CarPhysics component at the lane limit and finds the current lane again from the x position. For
 * the game's own player car during play, each change of lane is counted in the race stats. Other
 * classes read or set the pit flags through the small accessor methods.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/* Controls where the car should be */

[System.Serializable]
public class CarControl : MonoBehaviour
{
	public int desiredLane       = 0;
	public int currentLane       = 0;
	public int originalLane      = 0;
	[HideInInspector] public float turning = 0;
	[HideInInspector] public float skew    = 0;

	public bool overtaken;
	public bool nearmissed;

	public float rollAngle;

	/// <summary>
	/// The base returns null, so currentLaneInfo, desiredLaneInfo and GetClosestLane only work in a
	/// subclass that overrides this with a real list.
	/// </summary>
	[HideInInspector] public virtual List<LaneSetup> lanes
	{
		get { return null; }
	}

	public LaneSetup currentLaneInfo
	{
		get
		{
			return lanes[currentLane];
		}
	}

	public LaneSetup desiredLaneInfo
	{
		get
		{
			return lanes[desiredLane];
		}
	}

	/// <summary>
	/// Every live instance is listed here: Awake adds it and OnDestroy removes it.
	/// </summary>
	private static List<CarControl> _instances = new List<CarControl>();
  
	protected CarPhysics ph;

	protected float inlaneoffset;

	protected bool smoke_tire;

	protected float current_pitspeed = -1f;
	
	protected bool pitMode;
	protected bool pit;

	protected float acceleration;

	protected float steeringSharpness = 10;

	protected virtual void Awake()
	{
		ph = GetComponent<CarPhysics>();
		_instances.Add(this);

		overtaken = false;
	}

	protected virtual void OnDestroy()
	{
		_instances.Remove(this);
	}

	protected virtual void Start()
	{
		currentLane = GetClosestLane(transform.position.x);
		desiredLane = currentLane;
	}

	protected virtual void Update()
	{
		ph.desiredSpeed = Mathf.Min(ph.topSpeed, currentLaneInfo.speedLimit);

		int lane = currentLane;

		currentLane = GetClosestLane(transform.position.x);

		if (lane != currentLane)
			if ((GameMode.Instance.state == GameMode.eState.ingame) && (this == GameMode.Instance.carcontrol))
				GameMode.Instance.raceStats.laneswitches += 1;
	}

	/// <summary>
	/// The lane whose position is nearest to x wins, and on a tie the lower index is kept because
	/// the test is strict. For lane positions -3, 0 and 3 and x = 1.2, the gaps are 4.2, 1.2 and
	/// 1.8, so lane 1 is returned. An empty list, or lanes all 999 or more away, gives 0.
	/// </summary>
	public int GetClosestLane(float x)
	{
		float dif;
		float minDif = 999;
		int currentlane = 0;

		for (int i = 0; i < lanes.Count; ++i)
		{
			dif = Mathf.Abs(lanes[i].position - x);
			if (dif < minDif)
			{
				minDif = dif;
				currentlane = i;
			}
		}

		return currentlane;
	}

	public void TakeOut()
	{
		this.enabled = false;
	}

	public float GetAcceleration()
	{
		return acceleration;
	}

	public bool SmokeTire()
	{
		return smoke_tire;
	}

	public void SetPitMode(bool value)
	{
		pitMode = value;
	}

	public void SetPit(bool value)
	{
		pit = value;
	}

	public bool GetPitmode()
	{
		return pitMode;
	}
	
	public bool GetPit()
	{
		return pit;
	}
}
