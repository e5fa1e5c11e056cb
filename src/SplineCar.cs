/*
 * Maps a car whose logical transform moves in straight lanes onto a curved CurvySpline track. The
 * visible result is a separate object, splineObject, which carries the car's render meshes, sound
 * and damage effects. Each Update, NotSoLateUpdate turns the z gap to the main car plus
 * GameMode.allDistance into a distance along the spline wrapped by its length. It then adds the
 * lane offset measured from the shared middleX and snaps the result to the ground with raycasts.
 * The race camera instance is placed in LateUpdate instead, and a pit stop runs as three flagged
 * phases driven by the static SplineModePIT.pitTimer.
 */
using UnityEngine;
using System.Collections.Generic;
using FluffyUnderware.Curvy;

public class SplineCar : MonoBehaviour {
	/// <summary>
	/// World point on the spline for the current TF, before the lane offset is added; it also
	/// centres the visibility bounds.
	/// </summary>
	private	Vector3 splinePoint;
	/// <summary>
	/// Spline orientation for the current TF; the ground-fit methods tilt it and then multiply in
	/// transform.rotation before applying it to splineObject.
	/// </summary>
	private Quaternion orientation;

	/// <summary>
	/// Created in Awake and destroyed in OnDestroy; render transforms, car sound, damage effects
	/// and, for the camera, the camera mount are parented under it.
	/// </summary>
	private GameObject splineObject;
	public GameObject SplineObject {
		get {
			return splineObject;
		}
	}

	/// <summary>
	/// True during any of the three pit phases: drive in, parked or drive out.
	/// </summary>
	public bool InPit() {
		if (!pitMode && !pitModeCrossfade && !pitModeCrossfadeOut) return false;
		return true;
	}

	/// <summary>
	/// Shared by every instance; the first Start that finds it unset takes SplineCreator's spline
	/// and activates it.
	/// </summary>
	public static CurvySpline spline = null;

	static Ray ray = new Ray();

	/// <summary>
	/// Stays -1 until Start replaces it with the single bit of the "GroundForRay" layer; every
	/// ground raycast here uses it.
	/// </summary>
	private int rayMask = -1;

	/// <summary>
	/// Set in Start to the splineObject of the instance flagged as camera.
	/// </summary>
	static GameObject splineCamera = null;

	[Space(20)]
	public Transform frontWheel;
	public Transform rearWheel;
	public Transform[] frontWheelsLods;
	public Transform[] rearWheelsLods;

	/// <summary>
	/// Written by each Start from racing lane 1; the lane offset in NotSoLateUpdate and
	/// SetTransformation is measured from this x.
	/// </summary>
	public static float middleX;

	CarControl control;
	CarPhysics car;

	/// <summary>
	/// pitModeCrossfade is the drive-in phase, pitMode the parked phase and pitModeCrossfadeOut the
	/// drive-out phase; NotSoLateUpdate tests them in that order.
	/// </summary>
	bool pitMode = false;
	bool pitModeCrossfade = false;
	bool pitModeCrossfadeOut = false;

	/// <summary>
	/// Speed along the pit spline, multiplied by baseSpeedMultiplier when distance is advanced;
	/// shared by all instances.
	/// </summary>
	public static float pitspeed = 0;

	/// <summary>
	/// Gathered only for the player car, before the damage effect is instantiated, so Flashing
	/// toggles the car meshes but not that effect.
	/// </summary>
	Renderer[] renderers;

	SplineModePIT pit;

	/// <summary>
	/// spline_distance is the wrapped distance along the main spline; the pit distances are
	/// refreshed only for the player car; TF is the parameter from the last spline point
	/// calculation.
	/// </summary>
	float spline_distance = 0;
	float pit_in_distance = 0;
	float pit_out_distance = 0;
	float TF = 0;

	/// <summary>
	/// Moved under splineObject in Start with their local positions kept and rotations reset.
	/// </summary>
	[HideInInspector] public List<Transform> renderTransforms = new List<Transform>();

	/// <summary>
	/// The camera instance computes the shared frustum planes and is never tilted by the ground
	/// fit.
	/// </summary>
	public bool camera = false;
	public bool playerCar = false;
	public bool force_double_raycast = false;

	/// <summary>
	/// Written only by the camera instance in Update and read by every other car in
	/// CheckVisibility, so a car updated earlier in the frame sees the planes from the previous
	/// frame.
	/// </summary>
	static Plane[] cameraPlanes;
	Bounds bounds;

	public List<Transform> playerCarWheels = new List<Transform>();

	public List<Transform> cameraMountPoints = new List<Transform>();

	/// <summary>
	/// BoxCollider size and centre scaled by localScale; size.x and size.z set how far apart the
	/// two double-raycast probes are.
	/// </summary>
	Vector3 size;
	Vector3 center;
	Vector3 rel;

	/// <summary>
	/// The shadow starts as a child and is detached in Update once the car is no longer driven by
	/// an enabled CarControl.
	/// </summary>
	[SerializeField] Transform softShadowTransform;
	Material baseSoftShadowMaterial;
	Material softShadowMaterial;
	Vector3 softShadowScale = new Vector3(1.0f, 1.0f, 1.0f);
	Vector3 softShadowScaleMirror = new Vector3(1.0f, 1.0f, 1.0f);
	Color baseSoftShadowMainColor = Color.white;
	float baseSoftShadowAlpha = 1.0f;
	Color softShadowMainColor = Color.white;
	float softShadowAlpha = 1.0f;

	SplineCar CarCamSpline;

	[SerializeField] DamagePS damagePSPrefab;
	DamagePS damagePS;
	public DamagePS DamagePS {
		get {
			return damagePS;
		}
	}

	/// <summary>
	/// Built in Start for cars with CarPhysics, kept inactive until control is disabled, and moved
	/// onto splineObject every frame.
	/// </summary>
	public GameObject renderColl;
	public Vector3 tangent;
	public Vector3 tangentFar;
	/// <summary>
	/// Non-player cars start initialized; the player car's first spline calculation seeds
	/// GameMode.allDistance from the drop TF before setting it.
	/// </summary>
	bool initialized = false;
	public bool alwaysVisible = false;
	Vector3 last_pos;
	int frames = 0;
	float fixTimestep;
	float fwheel_rotation_x = 0.0f;

    void Awake()
    {
        // Created in Awake so it exists before Start reparents objects under it.
        splineObject = new GameObject(name + "_Spline");

        if (softShadowTransform)
        {
            softShadowScale = softShadowTransform.localScale;
            softShadowScaleMirror = softShadowScale;
            // Mirror copy with x flipped, keeping the same y and z.
            softShadowScaleMirror.x *= -1.0f;
            // Renderer.material gives this renderer its own material instance, so the alpha
            // changes in UpdateSoftShadow touch only this shadow.
            softShadowMaterial = softShadowTransform.GetComponent<MeshRenderer>().material;

            softShadowMainColor = softShadowMaterial.GetColor("_Color");
            softShadowAlpha = softShadowMainColor.a;
        }
    }

    void Start () {
		// A 10-unit cube, recentred on splinePoint each visibility test.
		bounds = new Bounds(splinePoint, new Vector3(10.0f, 10.0f, 10.0f));

        if (!spline)
        {
            spline = SplineCreator.Instance.spline;
            spline.gameObject.SetActive(true);
        }

        // The copied scale matches the scale that the lane offset later divides out through
        // TransformVector.
        splineObject.transform.localScale = transform.localScale;
		for ( int i = 0; i < renderTransforms.Count; ++i ) {
			// The local position is read before reparenting and written back after, so the offset
			// from the car origin is kept relative to splineObject.
			Vector3 local_position = renderTransforms[i].localPosition;
			renderTransforms[i].parent = splineObject.transform;
			renderTransforms[i].localPosition = local_position;
			renderTransforms[i].localRotation = Quaternion.Euler(0, 0, 0);
			if ( !renderTransforms[i].gameObject.activeSelf ) {
				renderTransforms[i].gameObject.SetActive(true);
			}
		}
		if ( playerCar ) {
			renderers = splineObject.GetComponentsInChildren<Renderer>();

			if ( damagePSPrefab != null ) {
				damagePS = Instantiate(damagePSPrefab);
				damagePS.transform.parent = splineObject.transform;
				damagePS.transform.ResetTransform(false);
			}
		}
		// Lane 1's position becomes the centre line for the lateral offset.
		middleX = GameMode.Instance.racingLanes[1].position;
		control = GetComponent<CarControl>();
		rayMask = 1 << LayerMask.NameToLayer("GroundForRay");
		fixTimestep = Time.fixedDeltaTime;
		pit = FindObjectOfType<SplineModePIT>();

		initialized = !playerCar;

		if ( camera ) {
			splineCamera = splineObject;
		}

		cp = car = GetComponent<CarPhysics>();
		if ( car ) {
			// The car sound is moved under splineObject so it plays from the visible car rather
			// than the logical one.
			GameObject carSound = car.carSound.gameObject;
			carSound.transform.parent = splineObject.transform;
			carSound.transform.localPosition = Vector3.zero;
		}

		// Same scaling as SetSize; call SetSize after a later scale change to refresh these
		// values.
		BoxCollider col = GetComponent<BoxCollider>();
		if ( col ) {
			size.x = col.size.x * transform.localScale.x;
			size.y = col.size.y * transform.localScale.y;
			size.z = col.size.z * transform.localScale.z;
			center.x = col.center.x * transform.localScale.x;
			center.y = col.center.y * transform.localScale.y;
			center.z = col.center.z * transform.localScale.z;
		}

		if ( car ) {
			renderColl = new GameObject("Collider_" + gameObject.name);

			// A non-kinematic body without gravity on the "RenderFenceCar" layer, whose
			// SplineCollider links it back to the real physics body.
			Rigidbody rb = renderColl.AddComponent<Rigidbody>();
			rb.isKinematic = false;
			rb.useGravity = false;
			col = renderColl.AddComponent<BoxCollider>();
			col.size = size;
			col.center = center;
			col.isTrigger = false;
			renderColl.layer = LayerMask.NameToLayer("RenderFenceCar");
			SplineCollider spcol = renderColl.AddComponent<SplineCollider>();
			spcol.SetRealBody(car.GetBody());
			spcol.carPhysics = cp;

			renderColl.SetActive(false);
		}

		if ( playerCar ) {
			CarCamSpline = GameMode.Instance.carCam.GetComponent<SplineCar>();
		}
	}

	CarPhysics cp;
	/// <summary>
	/// Recomputes collider size and centre from the current localScale, e.g. size 2 with scale 1.5
	/// gives 3.
	/// </summary>
	public void SetSize() {
		BoxCollider col = GetComponent<BoxCollider>();
		if ( col ) {
			size.x = col.size.x * transform.localScale.x;
			size.y = col.size.y * transform.localScale.y;
			size.z = col.size.z * transform.localScale.z;
			center.x = col.center.x * transform.localScale.x;
			center.y = col.center.y * transform.localScale.y;
			center.z = col.center.z * transform.localScale.z;
		}
	}
	private void CalculateSplienPoint() {
		if ( !initialized ) {
			// Runs once: converts the spline's drop TF into the base distance that all cars offset
			// from.
			GameMode.Instance.allDistance = spline.TFToDistance(SplineCreator.Instance.dropTF);
			initialized = true;
		}
		// Distance is the shared base plus this car's z lead over the main car, so the main car
		// itself sits at allDistance.
		float distance = GameMode.Instance.allDistance + transform.position.z - GameMode.Instance.car.transform.position.z;
		// Wraps by whole spline lengths: Length 1000 and distance 2350 give count 2 and
		// spline_distance 350. The cast truncates toward zero, so a distance between -Length and 0
		// gives count 0 and is not changed.
		int count = (int) ( distance / spline.Length );
		spline_distance = distance - ( spline.Length * count );

		float tf = spline.DistanceToTF(spline_distance);
		// Interpolation is in spline-local space, so the spline's world position is added.
		splinePoint = spline.InterpolateFast(tf) + spline.transform.position;
		orientation = spline.GetOrientationFast(tf);
		tangent = spline.GetTangentFast(tf);
		if ( playerCar ) {
			// Looks ahead by speedMultiplier * 62.5 distance units converted to TF, e.g.
			// multiplier 1 on a 1250-unit spline adds 0.05.
			tangentFar = spline.GetTangentFast(tf + ( CarPhysics.speedMultiplier * 100.0f * 0.625f / spline.Length ));
		}
		TF = tf;

	}
	/// <summary>
	/// Forward distance from the nearest spline point of from to that of to. When to lies behind,
	/// one lap is added: TFs 0.9 and 0.1 give 0.2 * Length.
	/// </summary>
	public float GetSplineDistance( Vector3 from, Vector3 to ) {
		Vector3 offset = spline.transform.position;
		float tfA = spline.GetNearestPointTF(from - offset);
		float tfB = spline.GetNearestPointTF(to - offset);
		if ( tfB < tfA ) {
			tfB += 1.0f;
		}
		return spline.Length * ( tfB - tfA );
    }
    /// <summary>
    /// True once the visible car's nearest TF has passed the TF nearest the pit's last checkpoint.
    /// </summary>
    public bool PitAllowed()
    {
		Vector3 offset = spline.transform.position;
		float tfA = spline.GetNearestPointTF(splineObject.transform.position - offset);
        float tfPit = spline.GetNearestPointTF(pit.lastCheckpioint.transform.position - offset);
        return tfPit < tfA;
    }
	/// <summary>
	/// Same forward wrap as the position overload, from two TFs already known.
	/// </summary>
	public float GetSplineDistance( float fromtf, float totf ) {
		float tfA = fromtf;
		float tfB = totf;
		if ( tfB < tfA ) {
			tfB += 1.0f;
		}
		return spline.Length * ( tfB - tfA );
	}
	/// <summary>
	/// Forward distance from the visible car's nearest spline point to the point nearest to.
	/// </summary>
	public float GetSplineDistance( Vector3 to ) {
		Vector3 offset = spline.transform.position;
		float tfA = spline.GetNearestPointTF(splineObject.transform.position - offset);
		float tfB = spline.GetNearestPointTF(to - offset);
		if ( tfB < tfA ) {
			tfB += 1.0f;
		}
		return spline.Length * ( tfB - tfA );
	}
	/// <summary>
	/// Starts from the TF cached by the last spline calculation instead of searching for the
	/// nearest point.
	/// </summary>
	public float GetSplineDistance( float totf ) {
		float tfA = TF;
		float tfB = totf;
		if ( tfB < tfA ) {
			tfB += 1.0f;
		}
		return spline.Length * ( tfB - tfA );
	}
    public void Update() {
		// Places splineObject first, so the distance registered below and the collider activation
		// use this frame's position.
		NotSoLateUpdate();
        if (camera)
        {
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(CameraManager.Instance.mainCamera);
        }

        CameraManager.Instance.RegisterDistance(splineObject.transform.position);

		// The render collider comes alive only once the car is no longer under active control.
		if ( renderColl && !control.enabled && !renderColl.activeSelf ) {
			renderColl.SetActive(true);
		}
		if ( softShadowTransform ) {
			// The parent check makes the detach run once for a car whose control was disabled;
			// without any CarControl the shadow is unparented every frame.
			if ( !control || ( control && !control.enabled && softShadowTransform.parent ) ) {
				softShadowTransform.parent = null;
				InitSoftShadow();
			}
		}
		// A negative timer means flashing is off; Flashing itself switches it off when the timer
		// runs out.
		if ( playerCar && flashingTimer >= 0 ) {
			Flashing();
		}
	}


    bool CheckVisibility() {
        // The player car always gets the full ground fit; other cars are tested against the
        // camera.
        if ( playerCar ) return true;
        if (!Camera.main) return false;
        if ( alwaysVisible ) return true;
        // Points more than 10 units behind the camera plane fail before the frustum test is run.
        if ( Vector3.Dot(splinePoint - Camera.main.transform.position, Camera.main.transform.forward) < -10.0f ) {
			return false;
		}
		bounds.center = splinePoint;
        return GeometryUtility.TestPlanesAABB(cameraPlanes, bounds);
	}

	void PitSplineDriveIn() {
		// Rate that brings the speed from topSpeed * baseSpeedMultiplier down to the 24.5872 floor
		// in 3 seconds, e.g. a start of 60 drops by about 11.8 per second.
		float speedChange = (GameMode.Instance.car.topSpeed * GameMode.Instance.baseSpeedMultiplier - 24.5872f ) / ( 3.0f );
		pitspeed -= speedChange * Time.deltaTime;
		if ( pitspeed < 24.5872f ) {
			pitspeed = 24.5872f;
		}

		float nearestPoint = SplineModePIT.Instance.pitspline.GetNearestPointTF(splineObject.transform.position);
		// A nearest TF above 0.8 is treated as the start of the pit spline, so the drive-in
		// advances from TF 0.
		if ( nearestPoint > 0.8f ) {
			nearestPoint = 0.0f;
		}

		float distance = SplineModePIT.Instance.pitspline.TFToDistance(nearestPoint);

		// The position advances as a distance along the pit spline, then is converted back to TF
		// for the orientation.
		distance += pitspeed * Time.deltaTime * GameMode.Instance.baseSpeedMultiplier;
		nearestPoint = SplineModePIT.Instance.pitspline.DistanceToTF(distance);
		splineObject.transform.position = SplineModePIT.Instance.pitspline.InterpolateByDistance(distance);
		splineObject.transform.rotation = SplineModePIT.Instance.pitspline.GetOrientationFast(nearestPoint);

		// Keeps the logical height above the ground without tilting to the surface.
		FitForGroudNoOrientation();

		// Wheel spin is speed over fwheel_d in radians per second, e.g. speed 10 with fwheel_d 0.5
		// gives about 1146 degrees per second. Entries of playerCarWheels index the two-element
		// wheel_rotation array.
		for ( int i = 0; i < playerCarWheels.Count; ++i ) {
			float mps = pitspeed;
			float mpsMul = mps / GameMode.Instance.car.fwheel_d;
			float degs = mpsMul * Mathf.Rad2Deg;
			wheel_rotation[i] -= degs * Time.deltaTime;
			if ( wheel_rotation[i] < -360.0f ) {
				wheel_rotation[i] += 360.0f;
			} else if ( wheel_rotation[i] > 360.0f ) {
				wheel_rotation[i] -= 360.0f;
			}
			Vector3 dir = new Vector3(wheel_rotation[i], 180.0f, 0.0f);
			playerCarWheels[i].localRotation = Quaternion.Euler(dir);
		}
	}

	void PitSplineDriveOut() {
		float maxSpeed = 24.5872f;

		// The speed rises from 0 to maxSpeed over one second and is clamped there.
		float speedChange = ( maxSpeed - 0.0f ) / ( 1.0f);
		pitspeed += speedChange * Time.deltaTime;
		if ( pitspeed > maxSpeed ) {
			pitspeed = maxSpeed;
		}

		float nearestPoint = SplineModePIT.Instance.pitspline.GetNearestPointTF(splineObject.transform.position);
		float distance = SplineModePIT.Instance.pitspline.TFToDistance(nearestPoint);

		distance += pitspeed * Time.deltaTime * GameMode.Instance.baseSpeedMultiplier;
		nearestPoint = SplineModePIT.Instance.pitspline.DistanceToTF(distance);
		splineObject.transform.position = SplineModePIT.Instance.pitspline.InterpolateByDistance(distance);
		splineObject.transform.rotation = SplineModePIT.Instance.pitspline.GetOrientationFast(nearestPoint);

		FitForGroudNoOrientation();

		for ( int i = 0; i < playerCarWheels.Count; ++i ) {
			float mps = pitspeed;
			float mpsMul = mps / GameMode.Instance.car.fwheel_d;
			float degs = mpsMul * Mathf.Rad2Deg;
			// The second wheel turns 100 times faster than the first.
			if ( i == 1 ) {
				degs *= 100.0f;
			}
			wheel_rotation[i] -= degs * Time.deltaTime;
			// A step can pass 360 degrees here, so the angle is wrapped by the remainder.
			if ( wheel_rotation[i] < -360.0f ) {
				wheel_rotation[i] %= 360.0f;
			} else if ( wheel_rotation[i] > 360.0f ) {
				wheel_rotation[i] %= 360.0f;
			}
			Vector3 dir = new Vector3(wheel_rotation[i], 180.0f, 0.0f);
			playerCarWheels[i].localRotation = Quaternion.Euler(dir);
		}
	}

	private void FitForGroudNoOrientation() {
		// Casts down from 10 units above across 100 units of GroundForRay; on a miss the position
		// is left unchanged.
		if ( Physics.Raycast(splineObject.transform.position + Vector3.up * 10.0f, -Vector3.up, out info, 100.0f, rayMask) ) {
			splineObject.transform.position = info.point + Vector3.up * transform.position.y;
		}
	}

	RaycastHit info;
	/// <summary>
	/// Like FitForGroud, but the height is applied along the main car's visible up while the
	/// forward distance to that car is taken from a world-up placement.
	/// </summary>
	private void FitCameraForGroud(Transform trans = null) {
		if ( trans == null ) {
			trans = splineObject.transform;
		}
		if ( Physics.Raycast(trans.position + Vector3.up * 10.0f, -Vector3.up, out info, 100.0f, rayMask) ) {
			Transform main_car_transform = GameMode.Instance.splinecar.getObject().transform;
			Vector3 pos = info.point + main_car_transform.up * transform.position.y;
			Vector3 pos2 = info.point + Vector3.up * transform.position.y;

			// Removes the forward component of pos relative to the main car and replaces it with
			// that of pos2, so only the height direction differs.
			pos -= main_car_transform.forward * Vector3.Dot(pos - main_car_transform.position, main_car_transform.forward);
			pos += main_car_transform.forward * Vector3.Dot(pos2 - main_car_transform.position, main_car_transform.forward);

			trans.position = pos;


			// Acos of the dot gives an unsigned tilt between 0 and 180 degrees, applied about
			// tangent.
			float angle = Mathf.Acos(Vector3.Dot(info.normal, trans.up)) * Mathf.Rad2Deg;
			trans.Rotate(tangent, angle);

			orientation = trans.rotation;
		}
		// On a miss, the orientation left by the last spline calculation is used, still combined
		// with the car's own rotation.
		orientation *= transform.rotation;
		trans.rotation = orientation;
	}
	/// <summary>
	/// Single-raycast ground fit: drops the object onto the hit point at its logical height and,
	/// except for the camera, tilts it to the surface normal.
	/// </summary>
	private void FitForGroud(Transform trans = null) {
		if ( trans == null ) {
			trans = splineObject.transform;
		}
		Vector3 softShadowPos = Vector3.zero;
		Vector3 softShadowUp = Vector3.up;
		if ( Physics.Raycast(trans.position + Vector3.up * 10.0f, -Vector3.up, out info, 100.0f, rayMask) ) {
			// transform.position.y is the logical height, so a car raised in lane space stays
			// raised above the track.
			trans.position = info.point + Vector3.up * transform.position.y;

			if ( !camera ) {
				float angle = Mathf.Acos(Vector3.Dot(info.normal, trans.up)) * Mathf.Rad2Deg;
				trans.Rotate(tangent, angle);

				orientation = trans.rotation;
			}

			if ( softShadowTransform ) {
				softShadowPos = info.point;
				softShadowUp = -info.normal;
			}
		}
		// transform.rotation is multiplied in once per frame on top of the spline or ground
		// orientation.
		orientation *= transform.rotation;
		trans.rotation = orientation;

		// The shadow is driven here only when no enabled CarControl is present.
		if ( !control || ( control && !control.enabled && softShadowTransform ) ) {
			if ( softShadowTransform ) {
				UpdateSoftShadow(softShadowPos, softShadowUp);
			}
		}
	}

	RaycastHit info2;
	private void FitForGroudDoubleRaycast() {
		Transform trans = splineObject.transform;
		trans.rotation = orientation;

		// Sign of the product of the forward·right and forward·forward signs chooses which
		// diagonal the probes use; Sign returns 1 for 0, so facing +z gives +1.
		float side_multiplier = Mathf.Sign(Vector3.Dot(transform.forward, Vector3.right)) * Mathf.Sign(Vector3.Dot(transform.forward, Vector3.forward));

		// Probe points at opposite corners of the car box, front-right and back-left for a
		// multiplier of 1.
		Vector3 posA = trans.position + ( trans.forward * size.z ) + ( trans.right * ( size.x * side_multiplier ) );
		Vector3 posB = trans.position - ( trans.forward * size.z ) - ( trans.right * ( size.x * side_multiplier ) );

		bool hitA = Physics.Raycast(posA + Vector3.up * 10.0f, -Vector3.up, out info, 100.0f, rayMask);
		bool hitB = Physics.Raycast(posB + Vector3.up * 10.0f, -Vector3.up, out info2, 100.0f, rayMask);

		Vector3 softShadowPos = Vector3.zero;
		Vector3 softShadowUp = Vector3.up;
		if ( hitA && hitB ) {
			splineObject.transform.position = info.point + Vector3.up * transform.position.y;
			if ( !camera ) {
				Vector3 posA2 = info.point;
				Vector3 posB2 = info2.point;
				splineObject.transform.position = posA2 + ( posB2 - posA2 ) * 0.5f + Vector3.up * transform.position.y;
				// The cross of the corner-to-corner direction and forward is perpendicular to
				// both, and is flipped upward to serve as the surface normal.
				Vector3 cross = Vector3.Cross(( posB2 - posA2 ).normalized, trans.forward).normalized;
				if ( cross.y < 0 ) {
					cross = -cross;
				}
				float angle = Mathf.Acos(Vector3.Dot(cross, splineObject.transform.up)) * Mathf.Rad2Deg;
				splineObject.transform.Rotate(tangent, angle);

				orientation = splineObject.transform.rotation;

				if ( softShadowTransform ) {
					// The shadow sits at the midpoint between the two hits, facing into the
					// surface.
					softShadowTransform.position = softShadowPos = posA2 + ( posB2 - posA2 ) * 0.5f;
					softShadowUp = -cross;
				}
			}
		} else {
			// If either probe misses, the single-ray fit handles position, orientation and shadow,
			// hence the early return.
			FitForGroud();
			return;
		}
		orientation *= transform.rotation;
		splineObject.transform.rotation = orientation;

		if ( !control || ( control && !control.enabled && softShadowTransform ) ) {
			if ( softShadowTransform ) {
				UpdateSoftShadow(softShadowPos, softShadowUp);
			}
		}
	}

    void InitSoftShadow()
    {
    }
    void UpdateSoftShadow(Vector3 softShadowPos, Vector3 softShadowUp)
    {
        softShadowTransform.position = softShadowPos;
        // The shadow's z axis points along softShadowUp, with its y axis along the car's forward.
        softShadowTransform.rotation = Quaternion.LookRotation(softShadowUp, splineObject.transform.forward);
        Vector3 softShadowScale = this.softShadowScale;
        // Width shrinks as the car's right axis lines up with the shadow direction, e.g. |dot| 0.5
        // halves it, never below 0.2.
        softShadowScale.x *= Mathf.Max(
                            0.2f,
                                (1.0f - Mathf.Abs(Vector3.Dot(splineObject.transform.right, softShadowUp)))
                            );
        softShadowScale.z *= Mathf.Max(
                            0.2f,
                                (1.0f - Mathf.Abs(Vector3.Dot(splineObject.transform.forward, softShadowUp)))
                            );
        softShadowTransform.localScale = softShadowScale;
        // Fades with logical height: y 1.5 halves the base alpha and y of 3 or more hides it.
        softShadowMainColor.a = softShadowAlpha * (1.0f - (Mathf.Min(1.0f, transform.position.y / 3.0f)));
        softShadowMaterial.SetColor("_Color", softShadowMainColor);
    }

	/// <summary>
	/// Keeps the camera's pose relative to the main car: its up, forward and offset are measured in
	/// the main car's logical axes and rebuilt in the axes of the main car's visible object.
	/// </summary>
	void RaceCameraUpdate() {
		Transform main_car = GameMode.Instance.car.transform;

		Vector3 rotVec;
		rotVec.x = Vector3.Dot(main_car.transform.right, transform.up);
		rotVec.y = Vector3.Dot(main_car.transform.up, transform.up);
		rotVec.z = Vector3.Dot(main_car.transform.forward, transform.up);

		Vector3 directionVec;
		directionVec.x = Vector3.Dot(main_car.transform.right, transform.forward);
		directionVec.y = Vector3.Dot(main_car.transform.up, transform.forward);
		directionVec.z = Vector3.Dot(main_car.transform.forward, transform.forward);

		Vector3 distanceVec;
        distanceVec.x = Vector3.Dot(main_car.transform.right, transform.position - (main_car.transform.position));
        distanceVec.y = Vector3.Dot(main_car.transform.up, transform.position - (main_car.transform.position));
        distanceVec.z = Vector3.Dot(main_car.transform.forward, transform.position - (main_car.transform.position));
		// Stores the camera offset in the main car's logical local axes.
		last_pos = distanceVec;

        Transform main_car_transform = GameMode.Instance.splinecar.getObject().transform;

        rotVec = ( main_car_transform.right * rotVec.x ) + ( main_car_transform.up * rotVec.y ) + ( main_car_transform.forward * rotVec.z );
        directionVec = ( main_car_transform.right * directionVec.x ) + ( main_car_transform.up * directionVec.y ) + ( main_car_transform.forward * directionVec.z );
        distanceVec = ( main_car_transform.right * distanceVec.x ) + ( main_car_transform.up * distanceVec.y ) + ( main_car_transform.forward * distanceVec.z );

        splineObject.transform.position = main_car_transform.position + distanceVec;
		splineObject.transform.rotation = Quaternion.LookRotation(directionVec, rotVec);
	}
	private void LateUpdate() {
		// LateUpdate runs after every Update, so the main car's visible object has already been
		// placed this frame.
		if ( transform == GameMode.Instance.carCam.transform ) {
			RaceCameraUpdate();
		}
	}
	private void NotSoLateUpdate() {
		if ( camera ) {
			// Puts the first render transform back under splineObject if it was moved elsewhere;
			// the camera instance needs at least one entry.
			if ( renderTransforms[0].parent != splineObject.transform ) {
				renderTransforms[0].parent = splineObject.transform;
				renderTransforms[0].localPosition = Vector3.zero;
				renderTransforms[0].localRotation = Quaternion.Euler(0, 0, 0);
			}
		}

		if ( !pitMode && !pitModeCrossfade && !pitModeCrossfadeOut) {
			// The race camera instance is skipped here and placed in LateUpdate.
			if ( transform != GameMode.Instance.carCam.transform ) {
				CalculateSplienPoint();

				// Hidden cars are centred on the spline without lane offset or ground fit; the
				// return also skips the pit timer, milestone, collider sync and frame count.
				if ( !camera && !CheckVisibility() ) {
					splineObject.transform.rotation = orientation;
					splineObject.transform.position = splinePoint;
					if ( !control || ( control && !control.enabled ) ) {
						if ( softShadowTransform ) {
							UpdateSoftShadow(splinePoint, -splineObject.transform.up);
						}
					}
					return;
				} else {
					splineObject.transform.rotation = orientation;
					splineObject.transform.position = splinePoint;
				}

				// The lane offset drops z, since z is already spent as distance along the spline,
				// and divides by scale because TransformVector reapplies it: x = middleX + 3 at
				// scale 2 gives 1.5, back to 3 units along the right axis.
				rel = transform.position;
				rel.z = 0.0f;
				rel.x = ( transform.position.x - middleX ) / transform.localScale.x;
				rel.y /= transform.localScale.y;
				rel = splineObject.transform.TransformVector(rel);
				splineObject.transform.position += rel;

				if ( playerCar || force_double_raycast ) {
					FitForGroudDoubleRaycast();
				} else {
					if ( !camera ) {
						// Here playerCar is false, so an AI car that is abnormal or uncontrolled
						// uses two rays in lanes 0 and 1 and one ray in higher lanes; everything
						// else uses one ray.
						if ( playerCar || ( car && ( car.IsAbnormal() || !control.enabled ) ) ) {
							if ( car ) {
								if ( car.IsAbnormal() || !control.enabled ) {
									if ( control.currentLane <= 1 ) {
										FitForGroudDoubleRaycast();
									} else {
										FitForGroud();
									}
								}
							}
						} else {
							FitForGroud();
						}
					} else {
						FitForGroud();
					}
				}
			}
		} else if ( pitModeCrossfade ) {
			PitSplineDriveIn();
		} else if (pitModeCrossfadeOut){
			PitSplineDriveOut();
		} else {
			// Reached only in the parked phase, where the filling timer counts down.
			SplineModePIT.fillingTimer -= Time.deltaTime;
		}

		if ( pitMode || pitModeCrossfade || pitModeCrossfadeOut ) {
			// pitTimer counts down from pitTime + driveInTime + driveOutTime. With 5, 2 and 2 it
			// starts at 9, parks at 7, drives out at 2 and ends at 0. The SetPit calls return
			// early when the state is unchanged.
			if ( SplineModePIT.pitTimer <= 0.0f ) {
				SetPitModeCrossfadeOut(false);
				SetPitMode(false);
			} else if ( SplineModePIT.pitTimer <= SplineModePIT.driveOutTime ) {
				SetPitModeCrossfadeOut(true);
				control.SetPitMode(false);
			} else if ( SplineModePIT.pitTimer <= ( SplineModePIT.allPitTime - SplineModePIT.driveInTime ) ) {
				SetPitMode(true);
			}
			SplineModePIT.pitTimer -= Time.deltaTime;
		}

		if ( playerCar ) {
			// milestone stuff
			float finishline = GetSplineDistance(TF, SplineCreator.Instance.finishLinePositionTF);
			// The milestone appears once, 50 to 100 units before the finish, placed that far ahead
			// in logical z.
			if ( finishline < 100.0f && finishline > 50.0f && !SplineCreator.Instance.mileStoneItem.gameObject.activeSelf ) {
                SplineCreator.Instance.mileStoneItem.gameObject.SetActive(true);
				SplineCreator.Instance.mileStoneItem.gameObject.GetComponent<Collider>().enabled = true;
				SplineCreator.Instance.mileStoneItem.position = new Vector3(0.0f, 0.0f, finishline) + transform.position;
			} else if ( finishline > spline.Length * 0.9f && SplineCreator.Instance.mileStoneItem.gameObject.activeSelf ) {
				SplineCreator.Instance.mileStoneItem.gameObject.SetActive(false);
			}

			// pit timer values
			pit_in_distance = GetSplineDistance(SplineModePIT.Instance.firstCheckpointTF);
			pit_out_distance = GetSplineDistance( SplineModePIT.Instance.lastCheckpiointTF );
		}

		if ( renderColl ) {
			// The render collider mirrors the visible pose so its collisions happen on the curved
			// track.
			renderColl.transform.position = splineObject.transform.position;
			renderColl.transform.rotation = splineObject.transform.rotation;
		}

		frames++;
	}

	private void OnDestroy() {
		// Particle disablers are deactivated before their objects are destroyed below.
		if ( splineObject && splineObject != null ) {
			ParticleDisabler[] pds = splineObject.GetComponentsInChildren<ParticleDisabler>();
			for ( int i = 0; i < pds.Length; ++i ) {
				pds[i].Deactivate();
			}
		}

		if ( renderColl && renderColl != null ) {
			ParticleDisabler[] pds = renderColl.GetComponentsInChildren<ParticleDisabler>();
			for ( int i = 0; i < pds.Length; ++i ) {
				pds[i].Deactivate();
			}
		}

		if ( splineObject ) {
            Destroy(splineObject.gameObject);
        }
        if (renderColl)
        {
            Destroy(renderColl);
        }
		// The shadow may have been detached from the car, so it is destroyed separately.
		if ( softShadowTransform ) {
            Destroy(softShadowTransform.gameObject);
        }
	}

	public GameObject getObject() {
		return splineObject;
	}
	public Vector3 getSplinePoint() {
		return splinePoint;
	}

	public void SetPitModeCrossfade( bool value ) {
		// Calls that do not change the flag do nothing. Enabling starts the whole pit sequence and
		// sets every pit timer.
		if ( pitModeCrossfade == value ) return;
		control.SetPit(value);
		pitModeCrossfade = value;
		if ( value ) {
			CameraManager.Instance.ActivatePitEnterCamera();

			pitspeed = GameMode.Instance.car.topSpeed;
			// Forward distance to the pit's last checkpoint divided by top speed, i.e. the travel
			// time at top speed.
			float distanceToPit = GetSplineDistance(splineObject.transform.position, pit.lastCheckpioint.transform.position) / GameMode.Instance.car.topSpeed;
			 
			SplineModePIT.allPitTime = SplineModePIT.pitTimer = SplineModePIT.pitTime + SplineModePIT.driveInTime + SplineModePIT.driveOutTime;

			// Ratio of that travel time to the pit duration, e.g. 15 s over 9 s gives about 1.67.
			CarPhysics.speedMultiplier = distanceToPit / SplineModePIT.allPitTime;
			SplineModePIT.fillingTimer = SplineModePIT.pitTime;
		}
	}

	/// <summary>
	/// Enabling ends the drive-in phase, switches to the exit camera and repairs damage.
	/// </summary>
	public void SetPitModeCrossfadeOut( bool value ) {
		if ( pitModeCrossfadeOut == value ) return;
		pitModeCrossfadeOut = value;
		if ( value ) {
			pitModeCrossfade = false;
			CameraManager.Instance.ActivatePitExitCamera();
			cp.carSound.SetPitMode(false);
			if ( damagePS != null )
				damagePS.Repair();
		}
		( (CarControl_Player) control ).SetPit(value);
	}

	/// <summary>
	/// Enabling parks the car at the pit stop point; disabling returns to racing, restores the
	/// speed multiplier, centres the lane and steps the lap counter.
	/// </summary>
	public void SetPitMode( bool value ) {
		if ( pitMode == value ) return;

		pitMode = value;
		if ( pitMode ) {
			// This local lookup hides the field of the same name inside this branch.
			SplineModePIT pit = FindObjectOfType<SplineModePIT>();

			CameraManager.Instance.ActivatePitCamera();

			if ( CanvasManager.Instance.IngameTutorialCanvas && CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Pit ) {
				( CanvasManager.Instance.IngameTutorialCanvas.GetTutorialScript(IngameTutorial.eIngameTutorialSteps.eITS_Pit) as PitTutorial ).ShowFueling();
			}

			cp.carSound.SetPitMode(true);
			control.SetPitMode(true);
			pitModeCrossfade = false;
			pitspeed = 0.0f;
			// The TF comes from SplineCreator's pit spline, while position and orientation come
			// from SplineModePIT's pit spline.
			float nearestPoint = SplineCreator.Instance.pitSpline.GetNearestPointTF(pit.stopPoint.position + Vector3.zero);
			splineObject.transform.position = SplineModePIT.Instance.pitspline.InterpolateFast(nearestPoint);
			splineObject.transform.rotation = SplineModePIT.Instance.pitspline.GetOrientationFast(nearestPoint);

			if ( Physics.Raycast(splineObject.transform.position + Vector3.up * 10.0f, -Vector3.up, out info, 100.0f, rayMask) ) {
				// Unlike FitForGroud, the car is placed right on the hit point with no height
				// offset.
				splineObject.transform.position = info.point;

				if ( !camera ) {
					float angle = Mathf.Acos(Vector3.Dot(info.normal, splineObject.transform.up)) * Mathf.Rad2Deg;
					splineObject.transform.Rotate(tangent, angle);

					orientation = splineObject.transform.rotation;
				}

			}
			orientation *= transform.rotation;
			splineObject.transform.rotation = orientation;

			
		} else {
			pitModeCrossfadeOut = false;

            CarPhysics.speedMultiplier = GameMode.Instance.baseSpeedMultiplier;

			CameraManager.Instance.ActivateRacingCamera();

			control.SetPitMode(false);
			( (CarControl_Player) control ).SetDesiredLane(1);
			GameMode.Instance.StepLapCounter(true);
			// Exiting resets the shared pit speed to top speed for the next drive-in.
			pitspeed = GameMode.Instance.car.topSpeed;
		}
	}

	public float GetSplineDistance() {
		return spline_distance;
	}

	public float GetPitInDistance() {
		return pit_in_distance;
	}

	public float GetPitOutDistance() {
		return pit_out_distance;
	}

	public float GetTF() {
		return TF;
	}

	/// <summary>
	/// Places splineObject at once from the current logical position with the same lane offset as
	/// NotSoLateUpdate, always using the two-ray ground fit.
	/// </summary>
	public void SetTransformation( float tf ) {
		CalculateSplienPoint();

		splineObject.transform.rotation = orientation;
		splineObject.transform.position = splinePoint;

		Vector3 rel = transform.position;
		rel.z = 0.0f;
		rel.x = ( transform.position.x - middleX ) / transform.localScale.x;
		rel.y /= transform.localScale.y;
		rel = splineObject.transform.TransformVector(rel);
		splineObject.transform.position += rel;

		FitForGroudDoubleRaycast();
	}

	/// <summary>
	/// Two wheel angles used only by the pit drive-in and drive-out loops.
	/// </summary>
	float[] wheel_rotation = new float[2];

	public void RotateWheels( float speed ) {
		// Radians per second from speed, sign flipped; speed 10 gives about -922 degrees per
		// second, so the angle grows about 15.4 degrees per frame at 60 fps.
		float speedMul = -speed / ( 0.62106f );
		float wheelRotationSpeed = speedMul * Mathf.Rad2Deg;

		fwheel_rotation_x -= wheelRotationSpeed * Time.deltaTime;
		if ( fwheel_rotation_x < -360.0f ) {
			fwheel_rotation_x += 360.0f;
		} else if ( fwheel_rotation_x > 360.0f ) {
			fwheel_rotation_x -= 360.0f;
		}

		// Either the single wheel pair or every LOD wheel gets the same angle.
		if ( frontWheel && rearWheel ) {
			frontWheel.localRotation = Quaternion.Euler(new Vector3(fwheel_rotation_x, 180.0f, 0.0f));
			rearWheel.localRotation = Quaternion.Euler(new Vector3(fwheel_rotation_x, 180.0f, 0.0f));
		} else {
			for ( int i = 0; i < frontWheelsLods.Length; ++i ) {
				frontWheelsLods[i].localRotation = Quaternion.Euler(new Vector3(fwheel_rotation_x, 180.0f, 0.0f));
			}

			for ( int i = 0; i < rearWheelsLods.Length; ++i ) {
				rearWheelsLods[i].localRotation = Quaternion.Euler(new Vector3(fwheel_rotation_x, 180.0f, 0.0f));
			}
		}
	}

	/// <summary>
	/// Negative means not flashing; Update calls Flashing only while this is at least 0.
	/// </summary>
	private float flashingTimer = -1.0f;

    public void StartFlashing( float time )
    {
		flashingTimer = time;
        if (damagePS != null)
            damagePS.Repair();
    }

	void Flashing()
	{
		// The fractional part times 10 gives 0 to 9, and modulo 4 picks the phase, so visibility
		// switches every 0.1 s: 2.35 gives 3 (shown) and 2.25 gives 2 (hidden).
		int i = (int)(( flashingTimer - (int)flashingTimer ) * 10.0f) % 4;
		bool state = i == 1 || i == 3;

		flashingTimer -= Time.deltaTime;
		if ( flashingTimer < 0.0f ) {
			// On expiry the renderers are left enabled, and Update stops calling this because the
			// timer is now negative.
			state = true;
		}

		for ( int j = 0; j < renderers.Length; j++ )
		{
			renderers[j].enabled = state;
		}
	}
}
