/*
 * Drives one race car's rigidbody. While its CarControl is enabled, Physics_FixedUpdate snaps the
 * heading to the control's turning angle and sets the velocity to topSpeed times the shared
 * speedMultiplier. Physics_Update shifts the player car and the systems tied to it back 800 units
 * along z. Disabling CarControl hands the body to Unity physics: Crash, Crash2, FinalCrash, Avoid,
 * SlowDown, SmokeTire and MakeDonut set private flags that FixedUpdate turns into forces each
 * physics step. Collision callbacks decide traffic crashes, player damage and spark or fire
 * effects through CrashManager. Update spins the wheels, counts down hit protection and lights
 * fires once a car stops, and LateUpdate predicts which traffic car ends up closest past each
 * friend record.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class  CarPhysics : MonoBehaviour {
    public float acceleration = 20;
    public float deceleration = 50;
    public float turnFactor = 20;
    public float turnFactorAtTopSpeed = 5;
    public float desiredSpeed = float.PositiveInfinity;
    [HideInInspector]
    public float topSpeed = 100;                        // the cars top speed

    /// <summary>
    /// Set by enableCatchUp; while true, Physics_FixedUpdate reapplies heading and skew every step
    /// instead of only when the turning angle changes.
    /// </summary>
    private bool  catchUp = false;
    private float catchUpTo = 0;
    public float myspeed { get; private set; }          // the current speed of the car
    public CarEngineSound carSound;
    [HideInInspector]
    public float maxTurnAngle = 5;

    public float steerability = 1;
    public Transform centerOfMass;
    [HideInInspector]
    public CarControl carControl;

    private Transform fWheel, rWheel;
    /// <summary>
    /// Awake multiplies both by π/2, so 0.66194 becomes about 1.0398 and 0.62106 about 0.9756;
    /// Update divides forward speed by these to get the wheel spin rate in radians per second.
    /// </summary>
    public float rwheel_d = 0.66194f, fwheel_d = 0.62106f;
    /// <summary>
    /// Accumulated wheel pitch in degrees, wrapped by one 360-degree step per frame in Update.
    /// </summary>
    private float fwheel_rotation_x, rwheel_rotation_x;

    public Transform trans;
    private Rigidbody body;
    /// <summary>
    /// Mirrors body.useGravity so Physics_FixedUpdate only writes the rigidbody flag when the
    /// enabled state of CarControl flips.
    /// </summary>
    [HideInInspector]
    public bool useGravity = false;
    /// <summary>
    /// Cached turning angle and the rotation built from it; lastRot also orients the velocity every
    /// step, so it holds the heading between turning changes.
    /// </summary>
    private float lastTurning;
    private Quaternion lastRot;

    /// <summary>
    /// Seconds of remaining hit protection; -10 means inactive, and Update uses the change to -10
    /// as the one moment to re-enable the collider.
    /// </summary>
    [HideInInspector]
    public float nodamage = - 10;                       // is car protected after hit
    public CarControl_Traffic Traffic;
    public ParticleSystem dragAffect;

    public Animator LOWrIDER;
    public Transform[] punctureWheels;
    const float max_height_shadow = 4f;

	public bool victoryLap = false;

    /// <summary>
    /// Raised from OnCollisionEnter when the player car rams a crashed car that is not avoiding.
    /// </summary>
    public static AccidentFaild accidentFailed;
    public delegate void AccidentFaild();
    [HideInInspector]
	public SplineCar splineCar;
	[HideInInspector]
	public RoadSignController roadController;

	/// <summary>
	/// The single linked spark effect that follows the contact point while a disabled car scrapes
	/// along; cleared on collision exit or once the car stops.
	/// </summary>
	private ParticleSystem sparkFire = null;

	/// <summary>
	/// Delay in seconds, reset to 0.3 on each collision enter, that must run out during stay
	/// callbacks before the linked spark effect starts.
	/// </summary>
	private float timer;
    /// <summary>
    /// Latches once the car has come to rest, so the fire effects spawn only once and no new linked
    /// sparks start afterwards.
    /// </summary>
    private bool crashEnded = false;

    [SerializeField]
    private Transform fxFireParent;

    /// <summary>
    /// Filled from GetComponentsInChildren, which also returns fxFireParent itself.
    /// </summary>
    private Transform[] fXFirePositions;

    /// <summary>
    /// Tire-smoke state: the two timers are the current and previous phase of the sine wave that
    /// bounces the punctured corner in FixedUpdate.
    /// </summary>
    private bool tire_smoking;
    private float tire_smoke_timer;
    private float prev_tire_smoke_timer;
    /// <summary>
    /// When true, Physics_FixedUpdate stops rotating, skewing and setting velocity, leaving the
    /// body to the forces applied in FixedUpdate.
    /// </summary>
    private bool disable_update;
    private float donut_prev_angle;
    private float donut_angle;
    private bool donut_change;
    /// <summary>
    /// crashed drives TurnOut, finalCrashed drives TurnOutFinal; turnout feeds IsAbnormal, and off
    /// latches once the spin has turned the car far enough.
    /// </summary>
    private bool crashed;
    private bool finalCrashed;
    private bool turnout;
    private bool off;
    /// <summary>
    /// Last particle system fetched from GameComponents; non-null means crash, smoke or donut
    /// effects were already set up, so each setup runs once per car.
    /// </summary>
    private ParticleSystem particles;
    /// <summary>
    /// Race distance handed to Crash2; PullFromEscapeLane2 times the car's z motion against it.
    /// </summary>
    private float halpoint;
    private bool avoid;
    private float avoid_dir;
    private int pullFromLane;
    /// <summary>
    /// Factor for FixedUpdate's braking force; zero means no SlowDown is active.
    /// </summary>
    private float slowing_down;
    private bool making_donut;
    private AccidentParicle donutParticle1;
    private AccidentParicle donutParticle2;
    /// <summary>
    /// Donut state: force is the signed sideways push, sign picks its direction, and max_delta is
    /// the accumulated yaw in degrees before the car changes direction.
    /// </summary>
    private float donut_force = 20f;
    private float donut_sign = 1f;
    private float donut_max_delta = 720f;
    /// <summary>
    /// Spin direction for TurnOut and TurnOutFinal torques, +1 or -1.
    /// </summary>
    private float sign = 1f;



    /// <summary>
    /// Gives three seconds of protection by turning the collider off and flashing the car; Update
    /// re-enables the collider when the count runs out.
    /// </summary>
    public void NoDamage() {
        nodamage = 3f;
        GetComponent<Collider>().enabled = false;
        splineCar.StartFlashing(nodamage);
    }

    /// <summary>
    /// Reads base speed and turn from TuningManager, caches components and wheels, and attaches a
    /// player or AI engine sound depending on whether a CarControl_Traffic is present.
    /// </summary>
    protected virtual void Awake ()
	{
        topSpeed = TuningManager.Instance.baseSpeed;
        maxTurnAngle = TuningManager.Instance.baseTurn;
        carControl = gameObject.GetComponent<CarControl>();
		if (centerOfMass)
        {
			// Rigidbody.centerOfMass is in local space, so the marker's world position is
			// converted first.
			GetComponent<Rigidbody>().centerOfMass = transform.InverseTransformPoint(centerOfMass.position);
		}
        trans = transform;
        body = GetComponent<Rigidbody>();
        useGravity = body.useGravity;

        fWheel = trans.Find("Racecar_A_Wheel_F");
        rWheel = trans.Find("Racecar_A_Wheel_R");

        // Done once here; calling Awake again would scale the diameters twice.
        rwheel_d = rwheel_d * Mathf.PI * 0.5f;
        fwheel_d = fwheel_d * Mathf.PI * 0.5f;

        Traffic = GetComponent<CarControl_Traffic>();
		if (Traffic == null)
			carSound = Instantiate (GameComponents.Instance.carSoundPlayerPrefab);
		else
			carSound = Instantiate (GameComponents.Instance.carSoundAIPrefab);

		// Parented at the car origin so the engine sound moves with the car.
		carSound.transform.parent = transform;
		carSound.transform.localPosition = Vector3.zero;

		LOWrIDER = GetComponentInChildren<Animator>();
        splineCar = GetComponent<SplineCar>();
        roadController = GetComponent<RoadSignController>();

        if (fxFireParent != null)
        {
            fXFirePositions = fxFireParent.GetComponentsInChildren<Transform> ();
        }
    }

    /// <summary>
    /// Skips entirely after a crash; in victory lap it only drives forward at 80 percent of the
    /// last measured speed.
    /// </summary>
    public void Physics_FixedUpdate()
    {
        if (crashed || finalCrashed)
            return;
        if(victoryLap) {
          body.velocity = Vector3.forward * (myspeed*0.8f);
          return;
        } else
        if (carControl.enabled)
        {
            if (useGravity)
                useGravity = body.useGravity = false;
            bool up = false;
            // Heading is rewritten only when turning differs from the cached value or catch-up is
            // on, which keeps the last rotation stable between changes.
            if (catchUp || up || carControl.turning != lastTurning)
            {
                if(!disable_update) {
                    lastTurning = carControl.turning;
                    lastRot = Quaternion.Euler(0, carControl.turning, 0);
                    trans.rotation = lastRot;
                    // Skew is scaled by deltaTime over 1/30 s, so at 60 fps half of
                    // carControl.skew is added per step, and at 30 fps all of it.
                    gameObject.transform.position = transform.position + new Vector3(carControl.skew * (Time.deltaTime / 0.033333335f),0,0);
                }
            }
        }
        else if (!useGravity)
            useGravity = body.useGravity = true;

        // Velocity follows lastRot, so with turning 10 the car moves 10 degrees off +z at topSpeed
        // × speedMultiplier.
        if (carControl.enabled && (!disable_update))
            body.velocity = (lastRot * Vector3.forward) * topSpeed * speedMultiplier;

        // Read by the victory-lap branch and by other scripts through the public getter.
        myspeed = body.velocity.magnitude;

    }

    /// <summary>
    /// Shared by every car; scales velocities in Physics_FixedUpdate, InstantSpeed and the speed
    /// cap in TurnOut.
    /// </summary>
    public static float speedMultiplier = 1f;
    public void Physics_Update()
    {

        // Keeps a controlled car's local y at zero whenever its local z is non-zero.
        if(carControl.enabled && trans.localPosition.z != 0) {

            trans.localPosition = new Vector3(trans.localPosition.x, 0, trans.localPosition.z);
        }

        if(this == GameMode.Instance.car) {
          // Origin shift: at z 905 the car moves to 105, and the outro car, camera, accident
          // collider, spawner, player control, milestone and pit mode all move by the same 800 so
          // relative positions hold.
          if (transform.position.z > 900) {
            var diff = new Vector3(0,0,800);
            transform.position -= diff;
            GameMode.Instance.TransportOutroCar(diff);
            GameMode.Instance.carCam.Transport(diff);
            GameMode.Instance.TransportAccidentCollider(diff);
            SpawnManager.Instance.Transport(diff);
            ((CarControl_Player)carControl).Transport(diff);
            SplineCreator.Instance.mileStoneItem.transform.position -= diff;
            SplineModePIT.Instance.Transport(diff);
            // catchUpTo is an absolute z, so it shifts with the world.
            catchUpTo -= diff.z;
          }
        }

    }

    /// <summary>
    /// Turns on per-step heading updates and records the current z.
    /// </summary>
    public void enableCatchUp() {
      catchUp = true;
      catchUpTo = transform.position.z;
    }

    /// <summary>
    /// Runs once per frame: hit-protection countdown, wheel animation for the player car or spline
    /// wheels for others, then the fire and spark handling once the car has stopped.
    /// </summary>
    protected virtual void Update() {
      if (nodamage > 0) {
          nodamage -= Time.deltaTime;
      } else if (nodamage > -10.0f) {
          nodamage = -10.0f;
          GetComponent<Collider>().enabled = true;
      }

	  if (carControl.enabled == false) {
		  splineCar.alwaysVisible = true;
	  }

      // Shadow-related factors clamped to minimums of 0.2 and 0.5, and a 0–1 height fade over 4
      // units.
      float forward = Mathf.Max(0.2f, new Vector2(trans.forward.x,trans.forward.z).magnitude);
	  float right = Mathf.Max(0.5f, new Vector2(trans.right.x,trans.right.z).magnitude);
      float up = Mathf.Max(0,max_height_shadow - trans.position.y) / max_height_shadow;
      var forward_speed = Vector3.Dot(GetComponent<Rigidbody>().velocity, transform.forward);
      // Wheel meshes are spun directly only for the player car outside pit mode with both wheel
      // transforms found.
      if (!carControl.GetPitmode () && rWheel != null && fWheel != null && this == GameMode.Instance.car) {
        // Angular rate ω = v / d in rad/s, turned into degrees; at 30 units/s the front wheel
        // turns about 1762 degrees per second.
        var anim = forward_speed / fwheel_d;
		var angle = anim * 180 / Mathf.PI;
		fwheel_rotation_x -= angle * Time.deltaTime;
		if (fwheel_rotation_x < -360)
			fwheel_rotation_x += 360;
		else if (fwheel_rotation_x > 360)
			fwheel_rotation_x -= 360;
		Vector3 euler = new Vector3(fwheel_rotation_x,180,0);
		fWheel.localRotation = Quaternion.Euler(euler);

        anim = forward_speed / rwheel_d;
        // A smoking tire spins the rear wheel ten times faster than the road speed, and a donut
        // spins it at ten times the donut force.
        if (carControl.SmokeTire())
        {
            anim *= 10 ;
        } else if (making_donut)
        {
            anim = Mathf.Abs(donut_force) * 10;
        }
        angle = anim * 180 / Mathf.PI;

		rwheel_rotation_x -= angle * Time.deltaTime;
		if (rwheel_rotation_x < -360)
			rwheel_rotation_x += 360;
		else if (rwheel_rotation_x > 360)
			rwheel_rotation_x -= 360;
		euler = new Vector3(rwheel_rotation_x,180,0);
		rWheel.localRotation = Quaternion.Euler(euler);

        if (dragAffect != null)
        {
            // Drag effect shows above 30 units/s of forward speed outside pit mode, and emission
            // is only written when it changes.
            bool needToShowDrag = Mathf.Abs(forward_speed) > 30 && !GameMode.Instance.carcontrol.GetPitmode();
            if (needToShowDrag != dragAffect.emission.enabled)
                dragAffect.enableEmission = needToShowDrag;
        }
      } else if (this != GameMode.Instance.car) {
        splineCar.RotateWheels(Vector3.Dot(transform.forward,body.velocity));
      }

        // A stopped car, unless the game-over reason is Finished, gets its fire effects once and
        // loses any running spark effect.
        if (body.velocity.magnitude < 0.01f && GameMode.Instance.gameOverReasonTemp != GameMode.eGameOverReason.Finished)
        {
            if (!crashEnded)
            {
                crashEnded = true;
                if (fXFirePositions != null && fXFirePositions.Length > 0)
                {
                    float min_y = -200;
                    Transform result = fXFirePositions[0];
                    Transform result2 = fXFirePositions[0];
                    // result ends as the highest transform by world y; result2 is whichever held
                    // the top spot just before it, or the first entry when the first is already
                    // highest.
                    for (int i = 0; i < fXFirePositions.Length; ++i)
                    {
                        if (fXFirePositions[i].position.y > result.position.y)
                        {
                            result2 = result;
                            result = fXFirePositions[i];
                        }
                    }
                    CrashManager.Instance.FX(FXType.fire, Vector3.zero, null, result, isDelay: false, isLinked: false);
                    CrashManager.Instance.FX(FXType.fire, Vector3.zero, null, result2, isDelay: false, isLinked: false);
                }
            }

            if (sparkFire != null)
            {
                CrashManager.Instance.StopDiasabler(sparkFire);
                sparkFire = null;
            }
        }
    }

    /// <summary>
    /// Collisions with rigidbodies more than 400 units from the player along z are ignored, so
    /// distant traffic pile-ups do not trigger effects or crashes.
    /// </summary>
    protected void OnCollisionEnter (Collision collision)
	{
		if (collision.rigidbody) {
			if (Mathf.Abs (collision.rigidbody.transform.position.z - GameMode.Instance.car.transform.position.z) > 400) {
				return;
			}
		}

		CarPhysics car_phys = collision.collider.gameObject.GetComponent<CarPhysics> ();

		// Player car hitting another car: that car counts as near-missed and overtaken, leaves the
		// slipstream candidates, and the engine plays a collision sound.
		if (this == GameMode.Instance.car) {
			CarControl car = collision.transform.gameObject.GetComponent<CarControl> ();
			if (car) {
				car.nearmissed = true;
				car.overtaken = true;
				GameMode.Instance.slipstreamManager.ClearBest (car.transform);
                carSound.EngineCollision();
            }
        } else {
			// A traffic car hit by another abnormal traffic car crashes with a random spin
			// direction and no turnout, and joins the accident list.
			if (car_phys && car_phys!=GameMode.Instance.car && car_phys.IsAbnormal ()) {
				Crash (UnityEngine.Random.Range (0, 2)== 0 ? - 1f : 1f, false);
				GameMode.Instance.accident_cars.Add (this);						
			} else if (car_phys && car_phys != GameMode.Instance.car && GameMode.Instance.GetAccidentHeppening() &&  carControl.currentLane == GameMode.Instance.escapeLane) {
				Avoid (-1f);
			}
		}

		// Player damage needs a crashed, non-avoiding car, the player outside pit mode, and
		// currentLane - 1 different from the escape lane; then 1000 damage is applied and
		// accidentFailed fires if anyone subscribed.
		if (car_phys != null && car_phys.IsCrashed() && !car_phys.IsAvoiding () && carControl.currentLane-1 != GameMode.Instance.escapeLane && carControl.GetPitmode() == false && this == GameMode.Instance.car)
		{
            GameMode.Instance.tuning.ApplyDamage(1000);
            if (accidentFailed != null)
                accidentFailed();
            
		}

        // The player car only makes sparks while under control; traffic cars make them in either
        // state, below.
        if (this == GameMode.Instance.car && this.carControl.enabled == true)
		    ChildCollisionEnter(collision, GetComponent<Rigidbody> (), gameObject.GetComponent<SplineCar> ().SplineObject.transform, transform);

        if (this != GameMode.Instance.car && this.carControl.enabled == false && GameMode.Instance.state == GameMode.eState.ingame)
        {
           
            carSound.SwitchEngineState(EngineState.stop);
        }

        if (this != GameMode.Instance.car)
            ChildCollisionEnter(collision, GetComponent<Rigidbody>(), gameObject.GetComponent<SplineCar>().SplineObject.transform, transform);

    }

    /// <summary>
    /// Forwards every stay contact to the sustained-spark logic using this car's own body and
    /// spline object.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        ChildCollisionStay(collision, GetComponent<Rigidbody>(), gameObject.GetComponent<SplineCar>().SplineObject.transform, transform);
    }

    private void OnCollisionExit(Collision collision)
	{
        ChildCollisionExit();
	}

    /// <summary>
    /// Ignores contacts when the car is nearly still (speed under about 0.32) or a mission is
    /// finished; otherwise resets the 0.3 s delay and spawns a one-shot spark.
    /// </summary>
    public void ChildCollisionEnter(Collision collision, Rigidbody rb, Transform parent, Transform target = null) {
        if (body.velocity.sqrMagnitude < 0.1f || (GameMode.gameMode == eGameMode.eGM_Mission && (GameMode.Instance.gameOverReason == GameMode.eGameOverReason.Finished || GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Finished)))
            return;

        timer = 0.3f;

		// A controlled car skips sparks against layers whose names contain those two strings; a
		// disabled car sparks on any layer.
		if (!carControl.enabled || (carControl.enabled && !LayerMask.LayerToName(collision.gameObject.layer).Contains("GroundForRay") &&
            !LayerMask.LayerToName(collision.gameObject.layer).Contains("TVBroadcastOSDItems")))
		{
            if (target != null)
            {
                // With a target, the averaged contact point is passed in the target's local space;
                // without one it stays in world space.
                CrashManager.Instance.FX(FXType.spark, target.InverseTransformPoint(CollPoint(collision)), rb, parent, isDelay: true);
            }
            else
                CrashManager.Instance.FX(FXType.spark, CollPoint(collision), rb, parent, isDelay: true);
        }
    }

    /// <summary>
    /// After the enter delay runs out, starts one linked spark effect for a disabled car that has
    /// not come to rest, then keeps moving it to the current contact point on later calls.
    /// </summary>
    public void ChildCollisionStay(Collision collision, Rigidbody rb, Transform parent, Transform target = null)

    {
        if (body.velocity.sqrMagnitude < 0.1f || (GameMode.gameMode == eGameMode.eGM_Mission && (GameMode.Instance.gameOverReason == GameMode.eGameOverReason.Finished || GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.Finished)))
            return;


        // Until the 0.3 s delay is spent, each stay call just subtracts the frame time.
        if (timer <= 0)
        {
        	if (!crashEnded && sparkFire == null && !carControl.enabled)
            { 
                if (target != null)
                {
                    sparkFire = CrashManager.Instance.FX(FXType.sparkFire, target.InverseTransformPoint(CollPoint(collision)), rb,parent, isDelay: false, isLinked: true);
                }
                else
                    sparkFire = CrashManager.Instance.FX(FXType.sparkFire, CollPoint(collision), rb, parent, isDelay: false, isLinked: true);
            }

        	if (!crashEnded && sparkFire != null && !carControl.enabled)
            {
                if (target != null)
                {
                    // The target-local point is written to localPosition, matching the local point
                    // used when the effect was created.
                    sparkFire.transform.localPosition = target.InverseTransformPoint(CollPoint(collision));
                }
                else
                
				sparkFire.transform.position = CollPoint(collision);
			}

        }
        else
            timer -= Time.deltaTime;
    }

    /// <summary>
    /// Hands the linked spark back to CrashManager so a new contact later can start a fresh one.
    /// </summary>
    public void ChildCollisionExit()
	{
		if (sparkFire != null)
		{
		    CrashManager.Instance.DisableFX(sparkFire);
			sparkFire = null;
		}
	}

	/// <summary>
	/// Averages all contact points: contacts at (0,0,0) and (2,0,4) give (1,0,2).
	/// </summary>
	private Vector3 CollPoint(Collision collision )
	{
		Vector3 collisionPoint = Vector3.zero; 

		foreach (ContactPoint contact in collision.contacts) {
			collisionPoint += (contact.point);
		}
		collisionPoint /= (float) collision.contacts.Length;

		return collisionPoint;
	}

	/// <summary>
	/// Deactivates at once and destroys after a second; a second call finds the object inactive and
	/// returns.
	/// </summary>
	public void Kill ()
	{
		if (!gameObject.activeSelf)
			return;

		gameObject.SetActive (false);
		Destroy (gameObject, 1.0f);
	}

	/// <summary>
	/// Rebuilds heading from the control's turning angle and sets velocity directly, scaled by
	/// speedMultiplier like Physics_FixedUpdate.
	/// </summary>
	public void InstantSpeed (float speed)
	{
        transform.rotation = Quaternion.Euler(0, carControl.turning, 0);
        GetComponent<Rigidbody>().velocity = transform.rotation * Vector3.forward * speed * speedMultiplier;
	}

	/// <summary>
	/// Finds the car behind a GameObject in three stages: any CarPhysics under it, including
	/// inactive ones, then any under the owners of StuntTriggers beneath it, then walking up
	/// through its parents.
	/// </summary>
	public static CarPhysics DigOut (GameObject go)
	{
		if (go == null)
			return null;
        var phys = go.GetComponentsInChildren<CarPhysics>(true);
		if (phys.Length>0)
			return phys [0];

        foreach (var item in go.GetComponentsInChildren<StuntTrigger>(true)) {
            phys = item.owner ? item.owner.GetComponentsInChildren<CarPhysics>(true) : null;
            if (phys != null && phys.Length>0)
                return phys [0];
        }
        CarPhysics result = null;
		while (go && result==null) {
			result = go.GetComponent<CarPhysics> ();
			// Once a component is found the loop exits because result is non-null; reaching the
			// root without one sets go to null.
			go = result == null ? (go.transform.parent ? go.transform.parent.gameObject : null) : result.gameObject;
		} 
		return result;
	}

    /// <summary>
    /// Runs every physics step; the state branches are exclusive in the order avoid, crashed,
    /// finalCrashed, slowing down, so an avoiding car (which is also crashed) uses only
    /// GiveSpaceForPlayer.
    /// </summary>
    private void FixedUpdate()
    {
        if (avoid)
        {
            GiveSpaceForPlayer();
        }

        else if (crashed)
        {
            TurnOut();
        }
        else if (finalCrashed)
        {
            TurnOutFinal();
        }
        else if (slowing_down != 0)
        {
            // Acceleration along z is slowing_down × vz; with value -0.5 at 40 units/s the car
            // decelerates at 20 units/s².
            body.AddForce(new Vector3(0, 0, body.velocity.z * slowing_down * body.mass));
        }
        if (!carControl.enabled) {
        	if (splineCar.DamagePS != null)
        		splineCar.DamagePS.Crashed();
            if (avoid || finalCrashed || crashed)
            {
                // antigravitacni sila
                if (transform.position.y > 2)
                {
                    // Dividing by fixedDeltaTime removes the whole upward velocity in one step,
                    // keeping crashed cars above y 2 from flying higher.
                    if (body.velocity.y > 0)
                        body.AddForce(Vector3.up * (-body.velocity.y) * body.mass / Time.fixedDeltaTime);
                }
            }
            else
            {
                // A disabled car in no special state loses a quarter of its forward speed per
                // second as acceleration.
                body.AddForce(Vector3.forward * (-body.velocity.z) * body.mass * 0.25f);
            }
        }

        if (tire_smoking)
        {
            // Once the smoking car is in lane 0, control updates stop for good and the wobble and
            // drag below take over.
            if (carControl.currentLane == 0)
                disable_update = true;
            if (disable_update)
            {
                Vector3 pos = transform.position + transform.right * body.centerOfMass.x + transform.up * body.centerOfMass.y + transform.forward * body.centerOfMass.z;
                // The impulse is half the change in sine between steps, so the puncture corner's
                // vertical velocity follows a sine of amplitude 0.5 as the phase advances with
                // forward speed.
                float val = ((Mathf.Sin(tire_smoke_timer) - Mathf.Sin(prev_tire_smoke_timer))) * 0.5f;
                body.AddForceAtPosition(Vector3.up * val * body.mass / Time.fixedDeltaTime, pos + Vector3.forward * smoke_tire_coord.y + Vector3.right * smoke_tire_coord.x);
                prev_tire_smoke_timer = tire_smoke_timer;
                tire_smoke_timer += Time.fixedDeltaTime * body.velocity.z * fwheel_d;

                // Drag of 0.175 × velocity as acceleration; the yaw torque below grows with
                // sideways velocity.
                body.AddForce(body.velocity * (body.mass * -0.175f));

                float val2 = Vector3.Dot(transform.right, body.velocity);
                body.AddTorque(Vector3.up * (val2 * 5f * body.inertiaTensor.y));
            }
        }

        // Donut physics: sideways force at the rear, opposite force at the center and a forward
        // push at the front spin the car in place, while the accumulated yaw decides when to
        // change direction.
        if (making_donut)
        {
            Vector3 pos = transform.position + transform.right * body.centerOfMass.x + transform.up * body.centerOfMass.y + transform.forward * body.centerOfMass.z;
            Vector3 pos2 = transform.position + body.centerOfMass + transform.forward * (-2);
            Vector3 vel = body.GetRelativePointVelocity(pos2 - pos);
            float val = Vector3.Dot(vel, transform.right);

            // Sideways speed above 10 resets the force to 20; otherwise it ramps by 5 per second,
            // and it is capped at 25 either way.
            if (Mathf.Abs(val) > 10f)
            {
                donut_force = 20f * donut_sign;
            } else
            if (!donut_change)
                donut_force += 5f * Time.fixedDeltaTime * donut_sign;
            if (Mathf.Abs(donut_force) > 25f)
                donut_force = 25f * Mathf.Sign(donut_force);

            // Particle rate is force² / 2, so 20 gives 200 and the cap of 25 gives 312.5.
            donutParticle1.GetComponent<AccidentParicle>().SetrateOvertime(donut_force * donut_force * 0.5f);
            donutParticle2.GetComponent<AccidentParicle>().SetrateOvertime(donut_force * donut_force * 0.5f);

            Vector3 force = transform.right * body.mass * donut_force;
            if (!donut_change)
            {
                // Equal and opposite sideways forces leave no net sideways push, only yaw torque.
                body.AddForceAtPosition(force, pos + transform.forward * (-2));
                body.AddForce(-force);
                force = transform.forward * body.mass * Mathf.Abs(donut_force);
                body.AddForceAtPosition(force, pos + transform.forward * 2);
            }

            // antigravitacni sila
            if (transform.position.y > 0.01)
            {
                if (body.velocity.y > 0)
                    body.AddForce(Vector3.up * (-body.velocity.y) * body.mass / Time.fixedDeltaTime);
            }

            // Yaw change is wrapped into ±180, so going from 350 to 10 degrees adds +20, not -340.
            float a = transform.rotation.eulerAngles.y - donut_prev_angle;
            if (a > 180) a -= 360;
            else
                if (a < -180) a += 360;
            donut_angle += a;
            donut_prev_angle = transform.rotation.eulerAngles.y;
            float val2 = Vector3.Dot(Vector3.right, transform.forward);
            if (donut_change)
            {
                // Reference x is half the span from lane 0 to lane 3, minus 2.5; diff is how far
                // the point 2 units ahead of the car sits from it.
                float center = (GameMode.Instance.allLanes[3].position - GameMode.Instance.allLanes[0].position) * 0.5f - 2.5f;
                float diff = (transform.position + transform.forward * 2).x - center;
                val2 = Mathf.Sign(val2);
                if (val2 == Mathf.Sign(diff))
                {
                    // Picks the new spin direction from facing along z and the side of that
                    // reference; when the nose already points toward its side and is within 1
                    // unit, the direction is reversed.
                    donut_sign = Mathf.Sign(Vector3.Dot(Vector3.forward, transform.forward)) * Mathf.Sign(diff) * (
                        Mathf.Abs(diff) < 1f ? -1 : 1
                        );
                } else
                    donut_sign = Mathf.Sign(Vector3.Dot(Vector3.forward, transform.forward)) * Mathf.Sign(diff);
                donut_force = Mathf.Abs(donut_force) * donut_sign;
            }
            // Once sideways speed drops below 1 during a change, the yaw count resets and a new
            // limit of 360 to 719 degrees is drawn, so the next line clears donut_change and
            // forces resume.
            if (Mathf.Abs(val) < 1f && donut_change)
            {
                donut_angle = 0f;
                donut_max_delta = UnityEngine.Random.Range(360, 720);
            }

            donut_change = (Mathf.Abs(donut_angle) > donut_max_delta);
            if (carSound != null)
                carSound.Donut(donut_force);
        }
    }


    public bool isFinalCrash()
    {
        return finalCrashed;
    }

    public bool isSmokingTire()
    {
        return tire_smoking;
    }

    /// <summary>
    /// Starts a spin-out: control off, gravity on, zero friction so the body slides, and two
    /// accident particle systems at ±2 along the car created once; turn controls whether IsAbnormal
    /// reports it.
    /// </summary>
    public void Crash(float sign, bool turn = true)
    {
        this.sign = sign;

        crashed = true;

        carControl.enabled = false;

        if (splineCar.DamagePS != null)
            splineCar.DamagePS.Crashed();

        body.useGravity = true;

        Collider col = GetComponent<Collider>();
        col.enabled = true;
        col.material.dynamicFriction = 0;
        col.material.staticFriction = 0;

        turnout = turn;

        if (particles == null)
        {
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, 2, 0, false);
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, -2, 0, false);
        }
    }

    /// <summary>
    /// Like Crash, but the spin direction points toward the given lane, and the lane and halfpoint
    /// are stored for PullFromEscapeLane2.
    /// </summary>
    public void Crash2(int lane, float halfpoint, bool turn = true)
    {

        halpoint = halfpoint;

        // Lane 3 with the car in lane 1 gives +1; the same lane gives Mathf.Sign(0), which is +1.
        sign = Mathf.Sign(lane - carControl.currentLane);

        pullFromLane = lane;

        crashed = true;

        carControl.enabled = false;

        if (splineCar.DamagePS != null)
            splineCar.DamagePS.Crashed();

        body.useGravity = true;

        Collider col = GetComponent<Collider>();
        col.enabled = true;
        col.material.dynamicFriction = 0;
        col.material.staticFriction = 0;

        turnout = turn;

        if (particles == null)
        {
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, 2, 0, false);
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, -2, 0, false);
        }
    }

    /// <summary>
    /// Ends in a spin with small friction so the car slows and stops, and cuts the engine sound.
    /// </summary>
    public void FinalCrash()
    {
        finalCrashed = true;

        carControl.enabled = false;

        body.useGravity = true;

        Collider col = GetComponent<Collider>();
        col.enabled = true;
        col.material.dynamicFriction = 0.01f;
        col.material.staticFriction = 0.1f;
        
        if (particles == null)
        {
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, 2, 0, false);
            particles = GameComponents.Instance.GetNextParticleSystem();
            particles.GetComponent<AccidentParicle>().Activate(this, -2, 0, false);
        }

      carSound.SwitchEngineState(EngineState.stop);

      if (splineCar.DamagePS != null)
          splineCar.DamagePS.Crashed();

    }

    /// <summary>
    /// Puncture corner chosen in SmokeTire: x is ±1.2 for right or left, y is 1.4 for front or -1.5
    /// for rear.
    /// </summary>
    private Vector2 smoke_tire_coord;

    /// <summary>
    /// Sets up a puncture only when no particles exist yet: random corner, smoke at that corner,
    /// and tire_smoking for the FixedUpdate wobble; renderColl is activated on every call.
    /// </summary>
    public void SmokeTire()
    {
        if (particles == null)
        {
            particles = GameComponents.Instance.GetNextParticleSystem();
            smoke_tire_coord = new Vector2(UnityEngine.Random.Range(0, 2) == 0 ? -1.2f : 1.2f, UnityEngine.Random.Range(0, 2) == 0 ? -1.5f : 1.4f);
            particles.GetComponent<AccidentParicle>().Activate(this, smoke_tire_coord.y, smoke_tire_coord.x, true);
            tire_smoking = true;
            // Needs exactly four puncture wheels: indices 0–1 are used for the right side and 2–3
            // for the left; the chosen one replaces the hidden front or rear spline wheel.
            if (punctureWheels.Length == 4)
            {
                Transform punctureWheel = null;
                if (smoke_tire_coord.x > 0)
                {
                    punctureWheel = punctureWheels[UnityEngine.Random.Range(0, 2)];
                }
                else
                {
                    punctureWheel = punctureWheels[UnityEngine.Random.Range(2, 4)];
                }
                if (smoke_tire_coord.y > 0)
                {
                    punctureWheel.parent = splineCar.frontWheel;
                    splineCar.frontWheel.GetComponent<MeshRenderer>().enabled = false;
                }
                else
                {
                    punctureWheel.parent = splineCar.rearWheel;
                    splineCar.rearWheel.GetComponent<MeshRenderer>().enabled = false;
                }
                
                punctureWheel.transform.localPosition = Vector3.zero;
                punctureWheel.transform.localRotation = Quaternion.Euler(0,0,0);

                punctureWheel.gameObject.SetActive(true);
                Debug.Log((smoke_tire_coord.x > 0 ? "Right": "Left") + "-" + (smoke_tire_coord.y > 0f ? "Front" : "Rear"));
            }
        }

        splineCar.renderColl.SetActive(true);
    }

    /// <summary>
    /// Directions add up over repeated calls, but the switch to physics happens only on the first;
    /// it also sets crashed, so IsCrashed reports true.
    /// </summary>
    public void Avoid(float dir)
    {
        avoid_dir += dir;
        if (!avoid)
        {
            crashed = true;
            avoid = true;

            carControl.enabled = false;

            body.useGravity = true;

            Collider col = GetComponent<Collider>();
            col.enabled = true;
            col.material.dynamicFriction = 0;
            col.material.staticFriction = 0;
        }
    }

    /// <summary>
    /// Pushes the car sideways out of the escape lane in time for the player to arrive; with
    /// escapeLane 2 the distance is forced negative, so the push is toward lower x.
    /// </summary>
    void PullFromEscapeLane(float dir = 0)
    {
        CarPhysics player = GameMode.Instance.car;
        float margin = GameMode.Instance.racingLanes[1].position - GameMode.Instance.racingLanes[0].position;
        float torlodas = GameMode.Instance.racingLanes[GameMode.Instance.escapeLane].position;
        float dist = transform.position.x - torlodas;
        if (GameMode.Instance.escapeLane == 2)
            dist = -Mathf.Abs(dist);

        if (Mathf.Abs(dist) < margin)
        {
            float distancefromplayer = transform.position.z - player.transform.position.z;
            float speeddiff = player.body.velocity.z - body.velocity.z;
            float time = 0;
            // Time until the player reaches the car, with the closing speed floored at 0.25 so it
            // stays finite when the car is as fast or faster.
            time = Mathf.Abs(distancefromplayer / Mathf.Max(speeddiff, 0.25f));
            dist = Mathf.Sign(dist) * (margin - Mathf.Abs(dist));
            float acc = 0;
            if (time == 0)
                acc = Mathf.Sign(dist) * 100;
            else
                acc = 2 * dist / (time * time);

            // When already moving that way fast enough no push is added, otherwise only the
            // difference from the current x velocity.
            if (Mathf.Sign(dist) == Mathf.Sign(body.velocity.x))
            {
                if (Mathf.Abs(acc) < Mathf.Abs(body.velocity.x))
                    acc = 0;
                else
                    acc -= body.velocity.x;
            }
            // Multiplying by mass over fixedDeltaTime makes acc the velocity change applied in
            // this one step.
            body.AddForce(Vector3.right * acc * body.mass / Time.fixedDeltaTime);
        }

    }
    /// <summary>
    /// Times the crashed car against the player: while more than 0.2 s remain before the player
    /// covers halpoint, z velocity is set so the car reaches halpoint in that time; after that the
    /// crashed flag clears.
    /// </summary>
    void PullFromEscapeLane2(float dir = 0)
    {
        CarPhysics player = GameMode.Instance.car;
        float margin = GameMode.Instance.racingLanes[1].position - GameMode.Instance.racingLanes[0].position;
        float torlodas = GameMode.Instance.racingLanes[pullFromLane].position;
        float dist = transform.position.x - torlodas;


        float distancefromplayer = transform.position.z - player.transform.position.z;
        float speeddiff = player.body.velocity.z - body.velocity.z;
        float time = 0;
        time = Mathf.Abs(distancefromplayer / Mathf.Max(speeddiff, 0.25f));

        if (Mathf.Abs(dist) < margin)
        {
            dist = Mathf.Sign(dist) * (margin - Mathf.Abs(dist));

            float acc = 0;
            if (time == 0)
                acc = Mathf.Sign(dist) * 100;
            else
                acc = 2 * dist / (time * time);

            if (Mathf.Sign(dist) == Mathf.Sign(body.velocity.x))
            {
                if (Mathf.Abs(acc) < Mathf.Abs(body.velocity.x))
                    acc = 0;
                else
                    acc -= body.velocity.x;
            }
        }

        float t = (halpoint - GameMode.Instance.raceStats.distance)/GameMode.Instance.car.GetBody().velocity.z;
        
        if (t > 0.2f) {
          // The car's own race distance: player distance plus its z offset from the player.
          float dst = (GameMode.Instance.raceStats.distance + transform.position.z - GameMode.Instance.car.transform.position.z);
          float z = (halpoint - dst) / t;
          body.AddForce(new Vector3(0,0,z - body.velocity.z) * body.mass  / Time.fixedDeltaTime);
          float distc = transform.position.x - GameMode.Instance.racingLanes[pullFromLane].position;
		  if (pullFromLane == 2)
			  distc = -Mathf.Abs(distc);
          // Within 3 units of the pulled lane, x velocity is set to cover the remaining offset of
          // 3 in time t.
          if (Mathf.Abs(distc) < 3) {
			  distc = 3 * Mathf.Sign (distc);
			  body.AddForce(new Vector3(distc / t - body.velocity.x,0,0) * body.mass  / Time.fixedDeltaTime);
		  }
        } else {
          crashed = false;
        }
    }

    /// <summary>
    /// Hands the car to physics and makes FixedUpdate brake it by the given factor of its forward
    /// speed.
    /// </summary>
    public void SlowDown(float value)
    {
        carControl.enabled = false;
        slowing_down = value;
    }
    public bool IsSlowingDown()
    {
        return slowing_down != 0;
    }

    /// <summary>
    /// Only acts while the car is still ahead of the player; in lane 2 the direction is fixed to -1
    /// before the push.
    /// </summary>
    void GiveSpaceForPlayer()
    {
        if (transform.position.z - GameMode.Instance.car.transform.position.z < 0)
            return;
		
		if (carControl.currentLane == 2) {
            avoid_dir = -1;
        }

		
        PullFromEscapeLane(avoid_dir);
    }

    /// <summary>
    /// Spins with yaw and roll torques until the forward part of velocity drops below 80 percent of
    /// speed (about 37 degrees off the motion), then keeps the car low and within the road, capped
    /// to player top speed, and pulled out of the escape lane.
    /// </summary>
    void TurnOut()
    {
        if (!off)
        {
            float forw = Vector3.Dot(transform.forward, body.velocity);
            Vector3 v = transform.forward;
            v.y = 0;
            body.AddTorque(transform.up * body.inertiaTensor.y * Time.fixedDeltaTime * 800 * sign);
            body.AddTorque(transform.forward * body.inertiaTensor.z * Time.fixedDeltaTime * 1000 * sign);

            off = Mathf.Abs(forw / body.velocity.magnitude) < 0.8f;
        }

        // antigravitacni sila
        if (transform.position.y > 5)
        {
            if (body.velocity.y > 0)
                body.AddForce(Vector3.up * (-body.velocity.y) * body.mass / Time.fixedDeltaTime);
        }

        // antisliderova sila
        if (transform.position.z - GameMode.Instance.car.transform.position.z > 25)
        {
            if (transform.position.x < GameMode.Instance.allLanes[0].position)
            {
                if (body.velocity.x < 0)
                    body.AddForce(Vector3.right * (-body.velocity.x) * body.mass / Time.fixedDeltaTime);
            }
        }

        // A car faster than the player's top speed has the excess removed in one step, so it
        // cannot pull away.
        float diff2 = GameMode.Instance.car.topSpeed * speedMultiplier * 1.0f - body.velocity.z;
        if (diff2 < 0)
        {
            body.AddForce(Vector3.forward * (diff2 * body.mass / Time.fixedDeltaTime));
        }

        PullFromEscapeLane();
    }


    /// <summary>
    /// Same spin as TurnOut with twice the roll torque, plus keeping the car from drifting left of
    /// lane 1.
    /// </summary>
    void TurnOutFinal()
    {
        {
            if (!off)
            {
                float forw = Vector3.Dot(transform.forward, body.velocity);
                Vector3 v = transform.forward;
                v.y = 0;
                body.AddTorque(transform.up * body.inertiaTensor.y * Time.fixedDeltaTime * 800 * sign);
                body.AddTorque(transform.forward * body.inertiaTensor.z * Time.fixedDeltaTime * 2000 * sign);

                off = Mathf.Abs(forw / body.velocity.magnitude) < 0.8f;
            }

            // antigravitacni sila
            if (transform.position.y > 2)
            {
                if (body.velocity.y > 0)
                    body.AddForce(Vector3.up * (-body.velocity.y) * body.mass / Time.fixedDeltaTime);
            }

            if (transform.position.x < GameMode.Instance.allLanes[1].position)
            {
                if (body.velocity.x < 0)
                    body.AddForce(Vector3.right * (-body.velocity.x) * body.mass / Time.fixedDeltaTime);
            }

        }
        
    }

    /// <summary>
    /// True while avoiding, turned out by a crash, or final-crashed; OnCollisionEnter uses it to
    /// spread crashes between traffic cars.
    /// </summary>
    public bool IsAbnormal()
    {
        return avoid || turnout || finalCrashed;
    }
    
    public float BodySpeed()
    {
        return body.velocity.magnitude;
    }

    public Rigidbody GetBody()
    {
        return body;
    }

    public bool IsCrashed()
    {
        return crashed;
    }

    public bool IsAvoiding()
    {
        return avoid;
    }

    void OnDestroy()
    {
        particles = null;
    }

    /// <summary>
    /// Only controlled traffic cars take part in the friend-record prediction, and only while in
    /// game.
    /// </summary>
    void LateUpdate()
    {
        if ((GameMode.Instance.state == GameMode.eState.ingame) && this != GameMode.Instance.car)
        {
            if (carControl.enabled == true) {
				CheckFriendList();
			}
        }
    }

    /// <summary>
    /// Predicts each car's position when the player reaches each friend record: at player 1000,
    /// record 1200, speed 50 the ETA is 4 s; a car 30 ahead at 45 ends at 1210, 10 past, and the
    /// car with the smallest overshoot is kept.
    /// </summary>
    void CheckFriendList()
    {
        float playerRec = GameMode.Instance.raceStats.distance;
        float meEntRec = body.transform.position.z - GameMode.Instance.car.transform.position.z + playerRec;

        List<FriendRecordElement> list = GameMode.Instance.friendRecords;

        for (int i = 0; i < list.Count; i++)
        {
            FriendRecordElement el = list[i];

            float record = el.record / GameMode.YARD;

            // Once the player passes a record, its closest car is cleared.
            if (playerRec > record)
                el.closestEnemyCar = null;
            else
            {
                float playertofinish = record - playerRec;
                float eta = playertofinish / GameMode.Instance.car.body.velocity.z;

                float meatfinishline = body.velocity.z * eta + meEntRec;
                float diff = meatfinishline - record;

                if (diff >= 0)
                {
                    if (el.closestEnemyCar == null)
                    {
                        el.closestEnemyCar = splineCar.getObject().transform;
                        el.closestEnemyDistance = diff;
                    }
                    else
                        if (el.closestEnemyDistance > diff)
                    {
                        el.closestEnemyCar = splineCar.getObject().transform;
                        el.closestEnemyDistance = diff;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Zeroes both speed targets and the velocity; Physics_FixedUpdate then keeps velocity at zero
    /// while control is enabled.
    /// </summary>
    public void StopInmediate()
    {
        desiredSpeed = topSpeed = 0;
        body.velocity = Vector3.zero;
    }

    /// <summary>
    /// Starts a donut: control off, two dense rear smoke systems created once, the car moved to a
    /// random x between lanes 0 and 1 or lanes 2 and 3, and donut_change set so the first
    /// FixedUpdate picks a direction.
    /// </summary>
    public void MakeDonut()
    {
        making_donut = true;
        carSound.SetPitMode(true);
        carControl.enabled = false;

        body.useGravity = true;

        Collider col = GetComponent<Collider>();
        col.enabled = true;
        col.material.dynamicFriction = 0.01f;
        col.material.staticFriction = 0.1f;

        if (particles == null)
        {
            particles = GameComponents.Instance.GetNextParticleSystem();
            donutParticle1 = particles.GetComponent<AccidentParicle>();
            donutParticle1.Activate(this, -2, 1, true);
            donutParticle1.emissionRate *= 10;
            donutParticle1.SetStartLifetime(2);
            donutParticle1.SetMaxParticles(1000);
            donutParticle1.SetDonut(true);

            particles = GameComponents.Instance.GetNextParticleSystem();
            donutParticle2 = particles.GetComponent<AccidentParicle>();
            donutParticle2.Activate(this, -2, -1, true);
            donutParticle2.emissionRate *= 10;
            donutParticle2.SetStartLifetime(2);
            donutParticle2.SetMaxParticles(1000);
            donutParticle2.SetDonut(true);
        }

        donut_prev_angle = transform.rotation.eulerAngles.y;

        // Also stops Physics_FixedUpdate from steering or setting velocity during the donut.
        disable_update = true;
        int side = UnityEngine.Random.Range(0, 2);
        Vector3 pos = transform.position;
        if (side == 0)
        {
            pos.x = UnityEngine.Random.Range(GameMode.Instance.allLanes[0].position, GameMode.Instance.allLanes[1].position);
        }  else
        {
            pos.x = UnityEngine.Random.Range(GameMode.Instance.allLanes[2].position, GameMode.Instance.allLanes[3].position);
        }
        donut_change = true;
     
        transform.position = pos;
        donut_force = 20f * donut_sign;
        donut_max_delta = UnityEngine.Random.Range(360, 720);
    }
}
