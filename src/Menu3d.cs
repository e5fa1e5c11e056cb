/*
 * Drives the 3D menu scene: it spawns the selected car with its engine sound, drifts the car
 * between random offsets around a base point with spinning wheels, and cycles the camera through
 * random preset setups. Each frame Update runs car motion, setup blending, gyro input and then
 * camera placement, and LateUpdate makes the camera pivot follow the car anchor and moves the car
 * model and sound onto it. Car, camera setup, camera zoom and gyro are each small state machines
 * over MoveType: delay waits a random time, move animates, and unknown halts. They are switched
 * only through the Change methods, which reset timers and pick new random targets. With useGyro
 * on, turning the device rotates the camera pivots and halts the setup cycle until motion stops
 * and the zoom has returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Menu3d : MonoBehaviour
{
	private static Menu3d instance;

	public int debugCameraSetup;

	public bool debugCheck;

	private string st;

	[Header("GyroStuff")]
	public bool useGyro;

	[SerializeField]
	private Transform camHeightRafTrans;

	[SerializeField]
	private Vector2 minMaxYTurnAngle = new Vector2(220f, 140f);

	/// <summary>
	/// x is the rotation rate above which the gyro counts as active, and y is the largest rate
	/// magnitude passed on to the pivots.
	/// </summary>
	public Vector2 minMaxGyroAngle = new Vector2(0.4f, 4f);

	public float update = 10f;

	public Vector2 gyroSpeed = new Vector2(70f, 10f);

	public Vector2 camHeightMinMax = new Vector2(0.2f, 3f);

	public float gyroDelay = 2f;

	public Vector2 returnCameraSpeed = new Vector2(0.1f, 0.2f);

	public float cameraZoomTime = 2f;

	public float cameraZoomDist = 2f;

	[SerializeField]
	private float cameraZoomHeightOffset = -1f;

	[SerializeField]
	private float cameraZoomForwardOffset = 1f;

	public float followCarSpeed = 1f;

	private float gyroTimer;

	private MoveType gyroMoveType;

	private Vector3 origOrient;

	/// <summary>
	/// Counts down from cameraZoomTime to zero and drives the zoom blend factor from
	/// GetCameraZoomTime.
	/// </summary>
	private float cameraZoom;

	private float _cameraZoomDist;

	private Vector3 lastAxxis;

	[Header("CameraStuff")]
	public Transform cameraPositionsY;

	public Transform cameraPositionsX;

	[SerializeField]
	private float cameraPositionsYOffset;

	public Camera cam;

	public Vector2 camOffSetDelay;

	private float _camOffSetDelay;

	public Vector2 camOffSetSpeed;

	private float _camOffSetSpeed;

	public AnimationCurve cameraTransition;

	public List<CameraSetUps> cameraSetUps = new List<CameraSetUps>();

	private CameraSetUps currentSetup;

	private MoveType camMoveType;

	private MoveType camUpdateMoveType;

	private Vector3 camTarget;

	public Transform _camTarget;

	public Transform camPos;

	private float camTransitionTime;

	private float camDist;

	public Color bGColor;

	private int lastSetUp = -1;

	public float minOffset = 1f;

	private Vector3 origCameraPositionsY;

	private Vector3 origCameraPositionsX;

	[SerializeField]
	private float scrollSpeed;

	[Header("CarMotion")]
	[SerializeField]
	private CarEngineSound carEngineSoundPrefab;

	private CarEngineSound carEngineSound;

	private GameObject playerCarPrefab;

	public GameObject playerCarPos;

	public float carPosOffset;

	private MoveType moveType;

	public float turn;

	/// <summary>
	/// x,y bound the random sideways offset and z,w the random forward offset from origPos.
	/// </summary>
	public Vector4 offSetXY;

	public Vector2 offSetSpeed;

	public Vector2 offSetDelay;

	public AnimationCurve speedCurve;

	public AnimationCurve frontWheelTurnCurve;

	/// <summary>
	/// Distance from the car anchor to its target when the target was picked, used to turn
	/// remaining distance into progress.
	/// </summary>
	private float speedUp;

	private float _offSetSpeed;

	private float _offSetDelay;

	private Vector3 origRot;

	/// <summary>
	/// Roll angle in degrees applied to the camera aim, blended toward each setup's axisZ.
	/// </summary>
	private float origCamZ;

	private Vector3 origPos;

	private Vector2 newTempPos;

	private Vector3 newPos;

	private Transform wheelRL;

	private Transform wheelRR;

	private Transform wheelFL;

	private Transform wheelFR;

	private float scrool;

	private float wheelYTurn;

	private int startSetup;

	private Vector3 gyroOverride;

	private float tempSpeed;

	private float yRot;

	private bool isPaused;

	public static Menu3d Instance
	{
		get
		{
			return instance;
		}
	}

	public CarEngineSound CarEngineSound
	{
		get
		{
			return carEngineSound;
		}
	}

	public Transform playerCarPrefabTR
	{
		get
		{
			return playerCarPrefab.transform;
		}
	}

	private void Awake()
	{
		// The newest instance always wins: an older one has its whole GameObject destroyed
		// immediately.
		if (!instance)
		{
			instance = this;
		}
		else
		{
			DestroyImmediate(instance.gameObject);
			instance = this;
		}
	}

	private void OnDestroy()
	{
		if (playerCarPrefab != null)
		{
			UnityEngine.Object.Destroy(playerCarPrefab);
			playerCarPrefab = null;
		}
	}

	private void OnEnable()
	{
		if (DayNIght.Instance != null)
		{
			DayNIght.Instance.gameObject.SetActive(true);
		}
		if (playerCarPrefab != null && !playerCarPrefab.activeSelf)
		{
			playerCarPrefab.SetActive(true);
		}
		if (carEngineSound != null)
		{
			carEngineSound.SwitchEngineState(EngineState.RPM);
			carEngineSound.menu = true;
			carEngineSound.mainVolume = 0.3f;
			carEngineSound.SetRPMGear(false);
		}
	}

	private void OnDisable()
	{
		if (DayNIght.Instance != null)
		{
			DayNIght.Instance.gameObject.SetActive(false);
		}
		if (playerCarPrefab != null && playerCarPrefab.activeSelf)
		{
			playerCarPrefab.SetActive(false);
		}
	}

	private void Start()
	{
		cam = Camera.main;
		// Order matters below: pivot rest angles are read before gyro input can rotate them, the
		// camera is placed before GetCar, and origPos is read before ChangeMoveType uses it as the
		// base for random targets.
		DayNIght.Instance.SetDay(0.48f);
		if (Application.isPlaying)
		{
			origCameraPositionsY = cameraPositionsY.localRotation.eulerAngles;
			origCameraPositionsX = cameraPositionsX.localRotation.eulerAngles;
			Input.gyro.enabled = useGyro;
			if (useGyro)
			{
				origOrient = Input.gyro.attitude.eulerAngles;
			}
			debugCheck = false;
			SetCamStart();
			ChangeCamMoveType(MoveType.delay);
			GetCar();
			origPos = playerCarPos.transform.localPosition;
			origRot = playerCarPos.transform.localEulerAngles;
			ChangeMoveType(MoveType.delay);
		}
	}

	public void GetCar()
	{
		// Replaces any earlier car, loads the menu model named after the car type, puts the
		// profile's vinyl texture on its body, reuses a single engine sound object, and looks up
		// the four wheels among the car's direct children.
		TeamCarsType type = TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning());
		if (playerCarPrefab != null)
		{
			UnityEngine.Object.Destroy(playerCarPrefab);
		}
		playerCarPrefab = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Racecar_" + type.ToString() + "_menu"));
		playerCarPrefab.transform.position = playerCarPos.transform.position + playerCarPos.transform.forward * carPosOffset;
		playerCarPrefab.transform.localRotation = playerCarPos.transform.rotation;
		playerCarPrefab.transform.Find("Racecar_A/Body_Complete").GetComponent<MeshRenderer>().material.SetTexture("_VinylTex", Resources.Load<Texture>(Profile.Instance.diffuseTexture));
		if (carEngineSound == null)
		{
			carEngineSound = UnityEngine.Object.Instantiate(carEngineSoundPrefab);
		}
		// The engine sound is created only once, so later calls only move and reconfigure it.
		carEngineSound.transform.CopyTransform(playerCarPrefabTR);
		carEngineSound.menu = true;
		carEngineSound.mainVolume = 0.3f;
		carEngineSound.SwitchEngineState(EngineState.RPM);
		carEngineSound.SetRPMGear(false);
		int childCount = playerCarPrefab.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform child = playerCarPrefab.transform.GetChild(i);
			// Either capitalisation of the wheel prefix matches, and the first matching branch
			// wins for each child.
			if (child.name.Contains("Wheel_FL") || child.name.Contains("wheel_FL"))
			{
				wheelFL = child;
			}
			else if (child.name.Contains("Wheel_FR") || child.name.Contains("wheel_FR"))
			{
				wheelFR = child;
			}
			else if (child.name.Contains("Wheel_RL") || child.name.Contains("wheel_RL"))
			{
				wheelRL = child;
			}
			else if (child.name.Contains("Wheel_RR") || child.name.Contains("wheel_RR"))
			{
				wheelRR = child;
			}
		}
	}

	private void Update()
	{
		if (isPaused)
		{
			return;
		}
		if (Application.isPlaying)
		{
			if (DayNIght.Instance != null && !DayNIght.Instance.gameObject.activeSelf)
			{
				DayNIght.Instance.gameObject.SetActive(true);
			}
			// GyroUpdate runs after CameraPosUpdate and before CameraUpdate, so a gyro state
			// change halts the setup blend and changes the zoom mode within the same frame.
			PlayerCarUpdate();
			CameraPosUpdate();
			GyroUpdate();
			CameraUpdate();
		}
	}

	private void GyroUpdate()
	{
		if (!useGyro)
		{
			return;
		}
		gyroOverride = Input.gyro.rotationRateUnbiased;
		// Called every frame while motion continues, this re-arms gyroTimer, so the gyroDelay
		// countdown starts only once motion stops.
		if (IsGyroActive())
		{
			ChangeGyroMoveType(MoveType.move);
		}
		if (gyroMoveType == MoveType.move)
		{
			ChangeCamUpdateMoveType(MoveType.move);
			cameraPositionsY.transform.Rotate(0f, GetFixedGyro().y * gyroSpeed.y, 0f);
			cameraPositionsX.transform.Rotate(GetFixedGyro().x * gyroSpeed.x, 0f, 0f);
			if (!IsGyroActive())
			{
				if (gyroTimer <= 0f)
				{
					ChangeGyroMoveType(MoveType.delay);
				}
				else
				{
					gyroTimer -= Time.deltaTime;
				}
			}
		}
		if (gyroMoveType == MoveType.delay)
		{
			ChangeCamUpdateMoveType(MoveType.delay);
			float angleOffset = Mathf.Abs(cameraPositionsY.transform.localRotation.eulerAngles.y - origCameraPositionsY.y);
			if (angleOffset > 0.01f)
			{
				// With the default returnCameraSpeed (0.1, 0.2) Mathf.Clamp receives value 0.1
				// below min 0.2 and returns 0.2, so the pivot moves 0.2 times deltaTime of the way
				// back per frame.
				cameraPositionsY.transform.localRotation = Quaternion.Lerp(cameraPositionsY.transform.localRotation, Quaternion.Euler(origCameraPositionsY), Time.deltaTime * Mathf.Clamp(returnCameraSpeed.x, returnCameraSpeed.y, angleOffset / 10f));
			}
			angleOffset = Mathf.Abs(cameraPositionsX.transform.localRotation.eulerAngles.x - origCameraPositionsX.x);
			if (angleOffset > 0.01f)
			{
				cameraPositionsX.transform.localRotation = Quaternion.Lerp(cameraPositionsX.transform.localRotation, Quaternion.Euler(origCameraPositionsX), Time.deltaTime * Mathf.Clamp(returnCameraSpeed.x, returnCameraSpeed.y, angleOffset / 10f));
			}
		}
		// The check uses world yaw. When it falls outside the range, local yaw is set just inside
		// the nearer bound, so 250 becomes 219.9 and 10 becomes 140.1.
		if (cameraPositionsY.transform.rotation.eulerAngles.y <= minMaxYTurnAngle.x && cameraPositionsY.transform.rotation.eulerAngles.y >= minMaxYTurnAngle.y)
		{
			return;
		}
		Vector3 eulerAngles = cameraPositionsY.transform.localRotation.eulerAngles;
		if (cameraPositionsY.transform.localRotation.eulerAngles.y > minMaxYTurnAngle.x)
		{
			eulerAngles.y = minMaxYTurnAngle.x - 0.1f;
		}
		else if (cameraPositionsY.transform.localRotation.eulerAngles.y < minMaxYTurnAngle.y)
		{
			eulerAngles.y = minMaxYTurnAngle.y + 0.1f;
		}
		cameraPositionsY.transform.localRotation = Quaternion.Euler(eulerAngles);
	}

	/// <summary>
	/// Only x and y rates count, so spinning about z alone never activates the gyro camera.
	/// </summary>
	private bool IsGyroActive()
	{
		float rateX = Mathf.Abs(gyroOverride.x);
		float rateY = Mathf.Abs(gyroOverride.y);
		if (rateY > minMaxGyroAngle.x || rateX > minMaxGyroAngle.x)
		{
			return true;
		}
		return false;
	}

	private Vector3 GetFixedGyro()
	{
		// X is negated and z passes through unclamped. The result is then smoothed toward the
		// previous frame's axis at a rate of deltaTime times update.
		Vector3 clampedRate = new Vector3(-GetClampedValue(gyroOverride.x), GetClampedValue(gyroOverride.y), gyroOverride.z);
		Vector3 axis = Vector3.Lerp(lastAxxis, clampedRate, Time.deltaTime * update);
		// Pitch input is dropped when the camera is above the reference height plus
		// camHeightMinMax.y and x is negative, or below plus camHeightMinMax.x and x is positive.
		// The zeroed value is stored, so smoothing restarts from zero.
		if (cam.transform.position.y >= camHeightRafTrans.parent.TransformPoint(camHeightRafTrans.localPosition).y + camHeightMinMax.y && axis.x < 0f)
		{
			axis.x = 0f;
		}
		else if (cam.transform.position.y <= camHeightRafTrans.parent.TransformPoint(camHeightRafTrans.localPosition).y + camHeightMinMax.x && axis.x > 0f)
		{
			axis.x = 0f;
		}
		lastAxxis = axis;
		return axis;
	}

	/// <summary>
	/// Keeps the sign and caps the magnitude at minMaxGyroAngle.y, so with a cap of 4, 5.3 gives 4,
	/// -2 stays -2 and 0 gives 0.
	/// </summary>
	private float GetClampedValue(float value)
	{
		float sign = ((!(value < 0f)) ? 1 : (-1));
		float magnitude = ((!(Mathf.Abs(value) < minMaxGyroAngle.y)) ? minMaxGyroAngle.y : Mathf.Abs(value));
		return magnitude * sign;
	}

	private void LateUpdate()
	{
		if (Application.isPlaying && Vector3.Distance(cameraPositionsY.position, playerCarPos.transform.position) > 0.01f)
		{
			// The height offset is added only when iPhoneXFix reports an iPhone X. The pivot eases
			// toward the anchor at followCarSpeed instead of snapping.
			cameraPositionsY.position = Vector3.Lerp(cameraPositionsY.position, playerCarPos.transform.position + Vector3.up * ((!iPhoneXFix.IsiPhoneX) ? 0f : cameraPositionsYOffset), Time.deltaTime * followCarSpeed);
		}
		CarObjectPosUpdate();
	}

	private void CameraUpdate()
	{
		if (cameraZoom > 0f)
		{
			cameraZoom -= Time.deltaTime;
		}
		switch (camUpdateMoveType)
		{
		case MoveType.unknown:
			cam.transform.position = camPos.position;
			camTarget = _camTarget.position;
			break;
		case MoveType.move:
			// The blend factor rises from 0 to 1 as cameraZoom counts down, so each Lerp pulls
			// harder as the zoom time runs out.
			_cameraZoomDist = Mathf.Lerp(_cameraZoomDist, cameraZoomDist, GetCameraZoomTime());
			cam.transform.position = camPos.position - camPos.forward * _cameraZoomDist;
			camTarget = Vector3.Lerp(camTarget, playerCarPrefab.transform.position + Vector3.up * cameraZoomHeightOffset + playerCarPrefab.transform.forward * cameraZoomForwardOffset, GetCameraZoomTime());
			break;
		case MoveType.delay:
			_cameraZoomDist = Mathf.Lerp(_cameraZoomDist, 0f, GetCameraZoomTime());
			cam.transform.position = camPos.position - camPos.forward * _cameraZoomDist;
			camTarget = Vector3.Lerp(camTarget, _camTarget.position, GetCameraZoomTime());
			// At factor 1 the Lerp gives exactly 0, so this fires once cameraZoom has run out.
			// Resetting the gyro state to unknown resumes the automatic setup cycle.
			if (_cameraZoomDist <= 0f)
			{
				camTarget = _camTarget.position;
				ChangeCamUpdateMoveType(MoveType.unknown);
				ChangeGyroMoveType(MoveType.unknown);
			}
			break;
		}
		// The camera copies camPos's rotation before camPos is re-aimed below, so the camera shows
		// the previous frame's aim.
		cam.transform.rotation = camPos.rotation;
		Quaternion lookRotation = Quaternion.LookRotation(camTarget - cam.transform.position);
		Vector3 eulerAngles = lookRotation.eulerAngles;
		Vector3 fixedRollAngles = new Vector3(eulerAngles.x, eulerAngles.y, origCamZ);
		camPos.rotation = Quaternion.Euler(fixedRollAngles);
	}

	private float GetCameraZoomTime()
	{
		// With cameraZoomTime 2 and cameraZoom 1.5, this gives 0.25. cameraZoom can end slightly
		// below zero, which gives just over 1.
		return 1f - cameraZoom / cameraZoomTime;
	}

	private void SetCamStart(int index = -1)
	{
		if (index < 0)
		{
			// cameraSetUps must not be empty, since index 0 is read even when the list has no
			// entries.
			startSetup = UnityEngine.Random.Range(0, cameraSetUps.Count);
		}
		else
		{
			startSetup = index;
		}
		currentSetup = cameraSetUps[startSetup];
		lastSetUp = startSetup;
		camPos.transform.position = currentSetup.cam.position;
		origCamZ = currentSetup.axisZ;
		_camTarget.position = currentSetup.focus.position;
		cam.fieldOfView = currentSetup.FOV;
		if (Application.isPlaying)
		{
			// The camera is unparented so that its world position can be set directly each frame.
			cam.transform.SetParent(null);
		}
	}

	private void CameraPosUpdate()
	{
		if (camMoveType == MoveType.delay)
		{
			if (_camOffSetDelay <= 0f)
			{
				ChangeCamMoveType(MoveType.move);
			}
			else
			{
				_camOffSetDelay -= Time.deltaTime;
			}
		}
		if (camMoveType == MoveType.move)
		{
			// The transition curve must reach 1, or the camera never leaves move and no new setup
			// is picked.
			camTransitionTime += Time.deltaTime * _camOffSetSpeed;
			float transition = cameraTransition.Evaluate(camTransitionTime);
			// Each frame lerps from the current position by the curve value, so the approach
			// speeds up as the curve rises and lands exactly on the setup at 1.
			camPos.position = Vector3.Lerp(camPos.position, currentSetup.cam.position, transition);
			origCamZ = Mathf.Lerp(origCamZ, currentSetup.axisZ, transition);
			// The curve value is used here as a step length in world units, not a fraction.
			_camTarget.position = Vector3.MoveTowards(_camTarget.position, currentSetup.focus.position, transition);
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, currentSetup.FOV, transition);
			if (transition >= 1f)
			{
				ChangeCamMoveType(MoveType.delay);
			}
		}
	}

	private void PlayerCarUpdate()
	{
		if (moveType == MoveType.delay)
		{
			if (_offSetDelay <= 0f)
			{
				ChangeMoveType(MoveType.move);
			}
			else
			{
				_offSetDelay -= Time.deltaTime;
			}
		}
		if (moveType == MoveType.move)
		{
			if ((newPos - playerCarPos.transform.localPosition).magnitude <= 0.02f)
			{
				playerCarPos.transform.localPosition = newPos;
				ChangeMoveType(MoveType.delay);
			}
			else
			{
				// Progress is 1 minus remaining/initial distance: with 2 units initially and 0.5
				// left, the curve is evaluated at 0.75.
				float speedFactor = speedCurve.Evaluate(1f - Vector3.Distance(newPos, playerCarPos.transform.localPosition) / speedUp);
				// Adding a curve-scaled acceleration each frame makes tempSpeed the per-frame
				// step, so the car speeds up over the move.
				tempSpeed += speedFactor * _offSetSpeed * Time.deltaTime * Time.deltaTime;
				playerCarPos.transform.localPosition = Vector3.MoveTowards(playerCarPos.transform.localPosition, newPos, tempSpeed);
				// Yaw turns away from origRot by turn times the sideways shift chosen at pick
				// time, scaled by the same curve value.
				playerCarPos.transform.localEulerAngles = Vector3.Lerp(origRot, new Vector3(origRot.x, origRot.y + turn * -yRot, origRot.z), speedFactor);
				float yawDeviation = origRot.y - playerCarPos.transform.localRotation.eulerAngles.y;
				wheelYTurn = frontWheelTurnCurve.Evaluate(Mathf.Abs(yawDeviation));
			}
		}
		// All four wheels must have been found by GetCar. The front wheel steer angle holds its
		// last value while the car waits.
		scrool += scrollSpeed * Time.deltaTime;
		// Front wheels are set absolutely from the accumulated angle so steering can be applied.
		// The left one spins with negated angle, while rear wheels are rotated by the same amount
		// each frame.
		wheelFR.localRotation = Quaternion.Euler(scrool, wheelYTurn, 0f);
		wheelFL.localRotation = Quaternion.Euler(0f - scrool, wheelYTurn, 0f);
		wheelRR.Rotate(scrollSpeed * Time.deltaTime, 0f, 0f);
		wheelRL.Rotate(scrollSpeed * Time.deltaTime, 0f, 0f);
	}

	private void CarObjectPosUpdate()
	{
		if (playerCarPrefab != null && !playerCarPrefab.activeSelf)
		{
			playerCarPrefab.SetActive(true);
		}
		// Runs after LateUpdate moves the pivot, so the model and sound sit on the anchor's final
		// pose for this frame.
		playerCarPrefab.transform.position = playerCarPos.transform.position + playerCarPos.transform.forward * carPosOffset;
		playerCarPrefab.transform.localRotation = playerCarPos.transform.rotation;
		if (carEngineSound != null)
		{
			carEngineSound.transform.CopyTransform(playerCarPrefabTR);
		}
	}

	private void ChangeMoveType(MoveType moveT)
	{
		if (moveType == moveT)
		{
			return;
		}
		// Marking unknown first leaves no state branch active while the new state is being
		// prepared.
		moveType = MoveType.unknown;
		if (moveT == MoveType.delay)
		{
			_offSetDelay = UnityEngine.Random.Range(offSetDelay.x, offSetDelay.y);
		}
		if (moveT == MoveType.move)
		{
			tempSpeed = 0f;
			float distance = 0f;
			// Targets are re-rolled until one is at least minOffset away, so the offSetXY box must
			// contain such a point or this loop never ends. Height stays at origPos.y.
			while (distance < minOffset)
			{
				newTempPos = new Vector2(UnityEngine.Random.Range(offSetXY.x, offSetXY.y), UnityEngine.Random.Range(offSetXY.z, offSetXY.w));
				newPos = new Vector3(origPos.x + newTempPos.x, origPos.y, origPos.z + newTempPos.y);
				yRot = newPos.x - playerCarPos.transform.localPosition.x;
				distance = Vector3.Distance(newPos, playerCarPos.transform.localPosition);
			}
			_offSetSpeed = UnityEngine.Random.Range(offSetSpeed.x, offSetSpeed.y);
			speedUp = Vector3.Distance(newPos, playerCarPos.transform.localPosition);
		}
		moveType = moveT;
	}

	private void ChangeCamMoveType(MoveType moveT)
	{
		// Unlike ChangeMoveType there is no same-state check, so entering delay again re-rolls the
		// wait.
		camMoveType = MoveType.unknown;
		if (moveT == MoveType.delay)
		{
			_camOffSetDelay = UnityEngine.Random.Range(camOffSetDelay.x, camOffSetDelay.y);
		}
		if (moveT == MoveType.move)
		{
			int setupIndex = -1;
			camTransitionTime = 0f;
			// Starting at -1 forces at least one draw. A setup different from the last one is
			// required, so at least two setups are needed or this loop never ends.
			while (setupIndex == lastSetUp || setupIndex < 0)
			{
				setupIndex = UnityEngine.Random.Range(0, cameraSetUps.Count);
			}
			lastSetUp = setupIndex;
			currentSetup = cameraSetUps[setupIndex];
			camDist = Vector3.Distance(cam.transform.position, currentSetup.cam.position);
			_camOffSetSpeed = UnityEngine.Random.Range(camOffSetSpeed.x, camOffSetSpeed.y);
		}
		camMoveType = moveT;
	}

	private void ChangeCamUpdateMoveType(MoveType moveT)
	{
		if (moveT == camUpdateMoveType)
		{
			return;
		}
		camUpdateMoveType = moveT;
		// Both delay and move restart the zoom countdown, while unknown leaves it as it is.
		switch (camUpdateMoveType)
		{
		case MoveType.delay:
			cameraZoom = cameraZoomTime;
			break;
		case MoveType.move:
			cameraZoom = cameraZoomTime;
			break;
		}
	}

	private void ChangeGyroMoveType(MoveType moveT)
	{
		gyroMoveType = MoveType.unknown;
		switch (moveT)
		{
		case MoveType.unknown:
			// Leaving gyro control restarts the automatic setup cycle with a fresh random wait.
			ChangeCamMoveType(MoveType.delay);
			break;
		case MoveType.move:
			gyroTimer = gyroDelay;
			// Setting the setup state to unknown stops CameraPosUpdate, because it acts only in
			// delay or move.
			ChangeCamMoveType(MoveType.unknown);
			break;
		}
		gyroMoveType = moveT;
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		// Only Update checks isPaused, so LateUpdate keeps placing the car and the pivot while
		// paused.
		isPaused = !hasFocus;
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		isPaused = pauseStatus;
	}
}
