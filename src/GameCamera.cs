/*
 * Base class for scripted cameras driven from LateUpdate. The first LateUpdate after enabling
 * (reset) aims at the target, restores the base field of view and derives the zoom rate. Each
 * frame then runs the Move hook, turns toward the target at lookSpeed, and optionally zooms
 * between startTime and endTime and shakes. A timer drives the zoom window and the one-time
 * LifeTimeEnded event. Distances reported through RegisterDistance are kept as a running minimum,
 * which LateUpdate clears after use.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameCamera : MonoBehaviour {
	#region VARIABLES
	protected Transform target;
    public UnityEvent LifeTimeEnded;
	public bool noZRotation;

	#region HEADER
	[Space(8)]
	[Header("Zooming options")]
	[Space(8)]
	#endregion
	public bool zooming = false;
	protected float fov_speed = 0;

	[Space(8)]
	public float lifeTime = -1.0f;
	[Space(8)]
	public float lookSpeed = 5;
	public float goal_fov = 10;

	public float startTime = 0.0f;
	public float endTime = 3.0f;

	#region HEADER
	[Space(8)]
	[Header("Shaking options")]
	[Space(8)]
	#endregion
	public bool shaking = false;
	public bool shake_by_distance = false;
	public bool shake_by_closest_car = false; // sets the distance to the closest car instead of the player's car, useful for movie moments after the race ends
	public float max_shake_distance = 20.0f;

	[Range(0, 1)]
	public float shake_intensity = 0.5f;
	[Range(0, 5)]
	public float shakeSpeed = 0.1f;

	protected Camera cam;
	protected float fov_time = 2.0f;

	public float timer = 0.0f;
	public bool unscaledTimer = false;
	
	private float shake;
	private float goal_shake;
	/// <summary>
	/// Smallest distance registered since the last LateUpdate.
	/// </summary>
	private float closestDistance = float.MaxValue;
	private bool lifeTimeEnded;
	#endregion

	#region INTERNAL
	protected bool reset = true;

	private void Awake() {
		if (!cam) {
			cam = CameraManager.Instance.mainCamera;
		}
	}

	private void Start() {

	}

	private void OnEnable() {
		reset = true;
		goal_shake = shake = 0;
		timer = 0;
		lifeTimeEnded = false;

		fov_time = endTime - startTime;
	}

	protected virtual void Zoom() {
		if(timer < startTime || timer > endTime)
			return;

		// Narrows only while the field of view is above 10 degrees, whatever goal_fov is.
		if(cam.fieldOfView > 10)
			cam.fieldOfView -= fov_speed * Time.deltaTime;
	}

	// no conventional shake algorithm allowed
	private void Shake() {
		// Takes back last frame's offset before picking a new one, so shake offsets don't stack
		// across frames; the same scalar is applied along right, up and forward.
		transform.position += transform.right * -shake;
		transform.position += transform.up * -shake;
		transform.position += transform.forward * -shake;

		goal_shake = Random.Range(-shake_intensity, shake_intensity);

		if(shake_by_distance) {
			if(!shake_by_closest_car)
				goal_shake *= 1-Mathf.Min((target.transform.position - transform.position).magnitude / max_shake_distance, 1);
			else {
				goal_shake *= 1-Mathf.Min(closestDistance / max_shake_distance, 1);
			}
		}

		// Scaled by forward speed: a z velocity of 35 gives half, 70 or more gives full, and
		// reverse gives none.
		goal_shake *= Mathf.Clamp(GameMode.Instance.car.GetBody().velocity.z / 70, 0f, 1f);

		float dfl = (goal_shake - shake);
		float sign = dfl != 0 ? Mathf.Sign(dfl) : 0;
		shake += sign * Time.deltaTime * shakeSpeed;

		// If the step jumped past the goal, the sign flips and shake lands on the goal instead.
		if(sign != 0 &&  sign != Mathf.Sign(goal_shake - shake))
			shake = goal_shake;

		transform.position += transform.right * shake;
		transform.position += transform.up * shake;
		transform.position += transform.forward * shake;
	}

	public void Reset(bool reset_fov = true) {
		// Finds the car's spline object when no target has been set.
		if(!target)
			target = GameMode.Instance.car.GetComponent<SplineCar>().getObject().transform;

		if (lookSpeed > 0) {
			transform.rotation = GetRotation(target.transform.position - transform.position);
		}
		if (reset_fov) {
			cam.fieldOfView = CameraManager.Instance.base_fov;
		}

		fov_time = endTime - startTime;
		fov_speed = (cam.fieldOfView - goal_fov) / fov_time;

		goal_shake = shake = 0;
		reset = false;
	}

	protected virtual void LateUpdate() {
		if(!cam)
			cam = Camera.main;	

		if(reset && !target)
			target = GameMode.Instance.car.GetComponent<SplineCar>().getObject().transform;

		if(reset) {
			if(lookSpeed > 0) {
				transform.rotation = GetRotation(target.transform.position - transform.position);
			}
			cam.fieldOfView = CameraManager.Instance.base_fov;
			// Example: base 60, goal 10 and a window from 0 to 3 give 50 / 3 ≈ 16.7 degrees per
			// second.
			fov_speed = Mathf.Abs(CameraManager.Instance.base_fov - goal_fov) / fov_time;
			goal_shake = shake = 0;
		}

		Move();
		if(target) {
			Look();
		}

		if(zooming)
			Zoom();

		if(shaking)
			Shake();

		reset = false;

		if(unscaledTimer)
			timer += Time.unscaledDeltaTime;
		else
			timer += Time.deltaTime;

		if(lifeTime != -1 && timer > lifeTime && !lifeTimeEnded) {
			
			// Fires once per enable although the timer stays past lifeTime (RemoveAllListeners
			// leaves the inspector's listeners).
			lifeTimeEnded = true;
			LifeTimeEnded.Invoke();
			LifeTimeEnded.RemoveAllListeners();
		}

		// Cleared after use, so distances registered before the next LateUpdate feed the next
		// shake.
		closestDistance = float.MaxValue;
	}
	#endregion

	#region UTILITY
	public void SetTarget(Transform value) {
		target = value;
	}

	public Camera GetCamera() {
		if(!cam)
			cam = Camera.main;	
		return cam;
	}

	protected virtual void Move() {

	}

	protected virtual void Look() {
		Vector3 goalDir = (target.transform.position - transform.position).normalized;
		Vector3 currentDir = transform.forward;
		// Steps the forward vector toward the goal by lookSpeed per second; if the step passes the
		// goal, it snaps to it.
		Vector3 appliedDir = (goalDir - currentDir).normalized;
		currentDir = currentDir + appliedDir * Time.deltaTime * lookSpeed;
		if(Vector3.Dot((goalDir - currentDir), appliedDir) < 0) {
			currentDir = goalDir;
		}
		transform.rotation = GetRotation(currentDir);
	}

	/// <summary>
	/// Keeps only the smallest distance from this camera, which shake_by_closest_car uses.
	/// </summary>
	public void RegisterDistance(Vector3 value) {
		float dist = (value - transform.position).magnitude;
		if (dist < closestDistance) {
			closestDistance = dist;
		}
	}
	 
	private Quaternion GetRotation(Vector3 target) {
		Quaternion desiredRotation = Quaternion.identity;
		// With noZRotation, the current roll is kept and only pitch and yaw follow the target.
		if (!noZRotation) {
			desiredRotation = Quaternion.LookRotation(target);
		} else {
			Vector3 axisEuler = transform.eulerAngles;
			Vector3 dest = Quaternion.LookRotation(target).eulerAngles;
			desiredRotation = Quaternion.Euler(dest.x, dest.y, axisEuler.z);
		}
		return desiredRotation;
	}
	#endregion
}
