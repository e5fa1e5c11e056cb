/*
 * Chase camera that follows the car once SetCar has supplied it; until then FixedUpdate returns
 * early. Each physics step it derives a target from the car: x is lerped from the road middle
 * toward the car, height and distance come from the settings, and an optional sideways lean looks
 * into curves. Position then eases toward that target and the view direction eases toward
 * settings.focusPoint, with x clamped to the allowed range. ResetCam and ResetCamera place the
 * camera at once instead of easing it there.
 */
using UnityEngine;

[System.Serializable]
public class CarCameraSettings {
	public float shakeBySpeed = 0.025f;
	public float elevation = 20.3f;
	public float dropBehind = 10.0f;
	public Vector3 focusPoint = new Vector3(0.0f, -10.2f, 14.0f);
	public float FOV = 55f;
	/// <summary>
	/// Share of the car's offset from the road middle that the camera follows: with road middle 0,
	/// car x 4 and 0.1, the camera x is 0.4.
	/// </summary>
	public float xFollow = 0.1f;
	public float zFollow = 0.5f;
}

public class CarCamera : callbackOnDestroy {
	public CarCameraSettings settings;
	public Vector3 pos;
	private GameObject car;
	private Vector3 camPos = Vector3.zero;
	private Quaternion rot;
	private Vector3 camFocusPoint;
	private Vector3 camFocusPoint2;
	private float rotationSpeed = 0.3f;
	private GameObject speedParticle;

	private Vector3 vhcPos; // vehicle position
	/// <summary>
	/// Target for the sideways look offset; focuslateral_curr eases toward it and is the value
	/// actually applied.
	/// </summary>
	private float focuslateral;
	private float focuslateral_curr;
	private bool reset = false;

	public void SetCar(GameObject car) {
		this.car = car;
	}


	void Start() {
		CameraManager.Instance.mainCamera.fieldOfView = settings.FOV;
	}
	
	/// <summary>
	/// Only vhcPos.x is recomputed here; y and z keep their values from the last FixedUpdate or
	/// ResetCam, and the curve lean is cleared.
	/// </summary>
	public void ResetCamera() {
		focuslateral_curr = focuslateral = 0;
		float dt = Time.fixedDeltaTime;
		if (GameMode.Instance.carcontrol.GetPitmode()) {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		} else {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		}

		camPos.x = vhcPos.x;
		camPos.y = vhcPos.y + settings.elevation;
		camPos.z = vhcPos.z - settings.dropBehind;

		transform.position = camPos;

		camFocusPoint2 = camFocusPoint = settings.focusPoint;
		Vector3 focus = camFocusPoint - camFocusPoint2;
		if (focus.sqrMagnitude > 1) {
			focus.Normalize();
		}
		if (GameMode.Instance.carcontrol.GetPitmode()) {
			camFocusPoint2 = GameMode.Instance.CarPos - transform.position;
		} else {
			camFocusPoint2 += focus * dt * 10;
		}
		rot = Quaternion.LookRotation(camFocusPoint2, Vector3.up);


		pos = camPos;
		transform.rotation = rot;

		if (Camera.main.fieldOfView != settings.FOV) {
			Camera.main.fieldOfView = settings.FOV;
		}
	}

	/// <summary>
	/// Runs the same steps as FixedUpdate with easing factors of 1, so the camera lands on its
	/// target at once. It also pulls back by 0.05 times the car's forward speed, which is 3 units
	/// at a z velocity of 60.
	/// </summary>
	public void ResetCam() {
		vhcPos = car.transform.position;
		vhcPos.y = 0;
		float dt = Time.fixedDeltaTime;
		if (GameMode.Instance.carcontrol.GetPitmode()) {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		} else {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		}
		if (GameComponents.Instance.lookIntoTheCurve) {
			if (GameMode.Instance.splinecar.tangent.sqrMagnitude > 0) {
				float lateralDir = Vector3.Dot(GameMode.Instance.splinecar.tangentFar, GameMode.Instance.splinecar.getObject().transform.right);
				focuslateral = lateralDir * 5.0f;
				float dfl = (focuslateral - focuslateral_curr);
				float mul = Mathf.Abs(dfl/0.5f);
				focuslateral_curr += Mathf.Sign (dfl)*mul*dt;
			} else {
				focuslateral = focuslateral_curr = 0.0f;
			}
		} else {
			focuslateral = focuslateral_curr = 0.0f;
		}
		camFocusPoint2.x = focuslateral_curr;
		camPos.x = vhcPos.x - focuslateral_curr * 0.5f * (settings.dropBehind / 3.2f);
		camPos.y = vhcPos.y + settings.elevation;
		camPos.z = vhcPos.z - settings.dropBehind;
		camPos.z -= GameMode.Instance.car.GetBody().velocity.z * 0.05f;
		pos.x = Mathf.Lerp(transform.position.x , camPos.x , 1);
		pos.y = Mathf.Lerp(transform.position.y , camPos.y , 1);
		pos.z = Mathf.Lerp(transform.position.z , camPos.z , 1);
		camFocusPoint = settings.focusPoint;
		Vector3 focus = camFocusPoint - camFocusPoint2;
		if (focus.sqrMagnitude > 1) {
			focus.Normalize();
		}
		if (GameMode.Instance.carcontrol.GetPitmode()) {
			camFocusPoint2 = GameMode.Instance.CarPos - transform.position;
		} else {
			camFocusPoint2 += focus * dt * 10;
		}
		rot = Quaternion.LookRotation((camFocusPoint2), Vector3.up);

		pos.x = Mathf.Clamp(pos.x, GameComponents.Instance.minCameraX, GameComponents.Instance.maxCameraX);
		transform.position = pos;
		transform.rotation = rot;

		if (Camera.main.fieldOfView != settings.FOV) {
			Camera.main.fieldOfView = settings.FOV;
		}
	}
	
	public void FixedUpdate() {
		if (!car) {
			return;
		}
		vhcPos = car.transform.position;
		vhcPos.y = 0;
		float dt = Time.fixedDeltaTime;
		if (GameMode.Instance.carcontrol.GetPitmode()) {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		} else {
			vhcPos.x = Mathf.Lerp(GameMode.Instance.RoadMiddlePosition, GameMode.Instance.CarPos.x, settings.xFollow);
		}
		if (GameComponents.Instance.lookIntoTheCurve) {
			if (GameMode.Instance.splinecar.tangent.sqrMagnitude > 0) {
				// The dot of the far tangent with the road object's right axis scales the lean, up
				// to 5 units when the road ahead points fully sideways.
				float lateralDir = Vector3.Dot(GameMode.Instance.splinecar.tangentFar, GameMode.Instance.splinecar.getObject().transform.right);
				focuslateral = lateralDir * 5.0f;
				float dfl = (focuslateral - focuslateral_curr);
				float mul = Mathf.Abs(dfl/0.5f);
				// Closes the gap at twice its size per second: a gap of 2 at dt 0.02 moves 0.08
				// per step, so the lean eases in exponentially.
				focuslateral_curr += Mathf.Sign (dfl)*mul*dt;
			} else {
				focuslateral = focuslateral_curr = 0.0f;
			}
		} else {
			focuslateral = focuslateral_curr = 0.0f;
		}
		camFocusPoint2.x = focuslateral_curr;
		// The camera shifts opposite the lean: a lean of 2 with dropBehind 10 gives 2 × 0.5 ×
		// 3.125 = 3.125 units.
		camPos.x = vhcPos.x - focuslateral_curr * 0.5f * (settings.dropBehind / 3.2f);
		camPos.y = vhcPos.y + settings.elevation;
		camPos.z = vhcPos.z - settings.dropBehind;
		if (!reset) {
			// At dt 0.02, x closes 10% of its gap per step while y and z close 40%, so sideways
			// motion lags more.
			pos.x = Mathf.Lerp(transform.position.x , camPos.x , dt * 5);
			pos.y = Mathf.Lerp(transform.position.y , camPos.y , dt * 20);
			pos.z = Mathf.Lerp(transform.position.z , camPos.z , dt * 20);
			camFocusPoint = settings.focusPoint;
			// camFocusPoint2 is a view direction, not a world point. It moves toward
			// settings.focusPoint at up to 10 units per second, and proportionally slower once it
			// is within 1 unit.
			Vector3 focus = camFocusPoint - camFocusPoint2;
			if (focus.sqrMagnitude > 1) {
				focus.Normalize();
			}
			if (GameMode.Instance.carcontrol.GetPitmode()) {
				// In pit mode the view aims straight from the camera at the car.
				camFocusPoint2 = GameMode.Instance.CarPos - transform.position;
			} else {
				camFocusPoint2 += focus * dt * 10;
			}
			rot = Quaternion.LookRotation((camFocusPoint2), Vector3.up);

			pos.x = Mathf.Clamp(pos.x, GameComponents.Instance.minCameraX, GameComponents.Instance.maxCameraX);
		}

		transform.position = pos;
		transform.rotation = rot;

		if (Camera.main && Camera.main.fieldOfView != settings.FOV) {
			Camera.main.fieldOfView = settings.FOV;
		}
	}
	/// <summary>
	/// Moves the camera and its cached target together by -shift, so easing continues from the
	/// shifted spot instead of lerping across the jump.
	/// </summary>
	public void Transport(Vector3 shift) {
		camPos -= shift;
		transform.position -= shift;
	}
}
