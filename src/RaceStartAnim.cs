/*
 * Plays the pre-race intro: 40 stripped-down opponent cars are spawned and staged on the track,
 * and a camera shows them until the player releases Space or the left mouse button. Awake picks
 * one of three modes from GameMode.gameMode. On the first Update, initialize spawns and places the
 * cars for that mode, and the player car and spawn manager are hidden. Each frame then runs the
 * mode's update: the endless mode switches between fixed track cameras, while the event and
 * mission modes move one intro camera along a list of CameraRout paths. After the input, the
 * endless mode hands over at once, and the other two play their last route for 3 seconds before
 * EndEventInro restores the player car, picks the race camera, destroys the intro cars and
 * disables this object.
 */
using UnityEngine;
using System.Collections.Generic;


public class RaceStartAnim : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static RaceStartAnim Instance = null;

	void Awake()
	{
		Instance = this;
		// Resets the route index shared by every CameraRout, since a static keeps its value from
		// an earlier intro.
		CameraRout.current = -1;

		// A game mode outside these three leaves mode at its default, eInf.
		if ( GameMode.gameMode == eGameMode.eGM_Endless )
		{
			mode = eMode.eInf;
		}
		if ( GameMode.gameMode == eGameMode.eGM_Event )
		{
			mode = eMode.eEvt;
		}
		if ( GameMode.gameMode == eGameMode.eGM_Mission )
		{
			mode = eMode.eMis;
		}
		

		// Inactive children are included; if none are found, InitCarsForEndlesMode builds cameras
		// along the spline instead.
		if ( mode == eMode.eInf )
			cameras = GetComponentsInChildren<GameCamera>(true);
				
	}

	private GameCamera[] cameras;
	private enum eMode
	{
		eInf,
		eEvt,
		eMis
	}
	private eMode mode;
	/// <summary>
	/// Per-car intro state. It is a struct, so changes to speed or baseRot made on a copy must be
	/// written back into cars.
	/// </summary>
	private struct AnimCar
	{
		public Transform car;
		public SplineCar scar;
		public float speed;
		public Quaternion baseRot;
	}
	/// <summary>
	/// Endless mode fixes it at 100; mission mode ramps it after the input.
	/// </summary>
	private float introSpeed;
	private List<AnimCar> cars = new List<AnimCar>();
	/// <summary>
	/// True until the first Update has run initialize.
	/// </summary>
	private bool init = true;
	/// <summary>
	/// Lane of the previously placed endless car, so neighbours never share a lane.
	/// </summary>
	private int lastLane = -1;
	private int initPosition = 2;

	private GameObject eventModeCamera;
	private Vector3 eventCameraPosition;
	/// <summary>
	/// Set once the player ends the intro; IsIntroEnding exposes it.
	/// </summary>
	private bool eventModeEnd;
	private float cameraTimer;
	/// <summary>
	/// Seconds left after the input before EndEventInro hands over; -1 until then.
	/// </summary>
	private float eventModeIntroEnding = -1;
	private float intro_timer = 3;

	/// <summary>
	/// One camera move: the camera slides in a straight line from relativeStart to relativeEnd over
	/// time seconds while its aim follows one of three look-at rules, and done is raised when it
	/// arrives or when duration runs out.
	/// </summary>
	private class CameraRout
	{
		public GameObject camera;
		public Vector3 relativeStart;
		public Vector3 relativeEnd;

		public Transform startCar;
		public Transform endCar;
		private Vector3 lookAt;

		public float time;
		public float duration;

		public bool done;

		float timer;
		public void Update()
		{
			// done is recomputed every frame; once the end is reached the camera keeps stepping
			// past it and being clamped back, so done stays true.
			done = false;
			Vector3 dir = relativeEnd - relativeStart;
			// The speed covers the whole path in time seconds, so time must be above zero.
			// Example: a 100-unit path with time 20 moves 5 units per second, so with duration 5
			// the route is marked done after 5 seconds and 25 units.
			float speed = dir.magnitude / time;
			camera.transform.position += dir.normalized * speed * Time.deltaTime;

			// A negative dot product means the camera has passed relativeEnd, so it is snapped
			// onto it.
			if ( Vector3.Dot(dir, relativeEnd - camera.transform.position) < 0)
			{
				camera.transform.position = relativeEnd;
				done = true;
			}

			// With two cars, the aim point slides from the start car's position toward the end
			// car's over the same time as the camera move, clamping at the end car.
			if ( startCar && endCar )
			{
				Vector3 dir2 = endCar.position - startCar.position;
				float speed2 = dir2.magnitude / time;
				lookAt += dir2.normalized * speed2 * Time.deltaTime;
				camera.transform.rotation = Quaternion.LookRotation(lookAt - camera.transform.position);
				if ( Vector3.Dot(dir2, endCar.position - lookAt) < 0)
					lookAt = endCar.position;
			}
			else if ( startCar && ! endCar )
			{
				// With only a start car, the camera tracks it directly.
				lookAt = startCar.transform.position;
				camera.transform.rotation = Quaternion.LookRotation(lookAt - camera.transform.position);
			}
			else if ( ! startCar && ! endCar )
			{
				// With no cars, lookAt holds the lookDirection given to SetRoute and is used as a
				// direction.
				camera.transform.rotation = Quaternion.LookRotation(lookAt);
			}

			timer+=Time.deltaTime;
			if ( timer > duration)
			{
				done = true;
			}
		}

		public void Reset()
		{
			// Puts the camera back at the start and restarts the duration timer so the route can
			// be replayed.
			camera.transform.position = relativeStart;
			done = false;
			timer = 0;

			if ( startCar )
			{
				lookAt = startCar.position;
			}
			// Without a start car, lookAt holds the route's direction, not a point.
			camera.transform.rotation = Quaternion.LookRotation(startCar ? lookAt - camera.transform.position : lookAt);
		}

		public void SetRoute(Vector3 start, Vector3 end, Vector3 lookDirection, float time = 10.0f, Transform startcar = null, Transform endcar = null)
		{
			relativeStart = start;
			relativeEnd = end;
			startCar = startcar;
			endCar = endcar;
			this.time = time;
			// duration starts equal to time; callers that want to cut the move short overwrite it
			// afterwards.
			this.duration = time;

			if ( startcar )
			{
				lookAt = startcar.position;
			}
			else
			{
				lookAt = lookDirection;
			}
			// The first route set up moves the shared index off -1.
			if ( current == -1)
				current = 0;
		}

		/// <summary>
		/// Index into cameraRouts of the route being played; static, so it is shared by all routes.
		/// </summary>
		public static int current = -1;
	};

	private List<CameraRout> cameraRouts = new List<CameraRout>();

	void Start () {
		
	}

	public void initialize()
	{

		// Cars must exist before the mode-specific placement below.
		CreateCars();

		if ( mode == eMode.eInf )
			InitCarsForEndlesMode();
		
		if ( mode == eMode.eEvt )
			InitCarsForEventMode();

		if ( mode == eMode.eMis)
			InitCarsForMissionMode();
	}

	void CreateCars()
	{
		// Cleared so this object's rotation does not turn the cars parented to it.
		transform.rotation = Quaternion.Euler(0,0,0);
		// Always spawns 40 cars; the fixed indices used later (10, Count-16 and others) rely on
		// that.
		for ( int i = 0; i < 40; ++i)
		{
			AnimCar animCar = new AnimCar();
			GameObject go = GameObject.Instantiate( GameMode.Instance.itemPrefabs.opponents[ Random.Range(0, GameMode.Instance.itemPrefabs.opponents.Count) ] );			
			
			CarPaint carPaint = go.GetComponent<CarPaint>();

			if (carPaint)
			{
				List<Texture> textures = null;
				// The texture list is chosen by a substring of the clone's name, with the third
				// list as the fallback; the chosen list must not be empty.
				if (go.name.Contains("Chevrolet"))
					textures = SpawnManager.Instance.enemyTexturesChevrolet;
				else if (go.name.Contains("Ford"))
					textures = SpawnManager.Instance.enemyTexturesFord;
				else
					textures = SpawnManager.Instance.enemyTexturesToyota;

				int vinylIndex=Random.Range(0, textures.Count);
				for (int j = 0; j < carPaint.bodyRender.Length; j++) 
				{
					// Renderer.materials gives this renderer its own material instances, so the
					// vinyl changes only this car.
					for (int m = 0; m < carPaint.bodyRender[j].materials.Length; m++) 
					{
						carPaint.bodyRender[j].materials[m].SetTexture("_VinylTex", textures[vinylIndex]);
					}
				}
			}

			animCar.car = go.transform;
			animCar.car.parent = transform;
			animCar.scar = animCar.car.GetComponent<SplineCar>();
			// The sound object is moved under the spline object before CarPhysics, which holds the
			// reference, is destroyed below.
			animCar.car.GetComponent<CarPhysics>().carSound.transform.parent = animCar.scar.getObject().transform;
			animCar.car.GetComponent<CarPhysics>().carSound.transform.localPosition = Vector3.zero;
			animCar.scar.alwaysVisible = true;
			animCar.scar.force_double_raycast = ( mode == eMode.eEvt );
			animCar.scar.SetSize();
			// DestroyImmediate removes physics and control at once, so these cars are moved only
			// by this script.
			DestroyImmediate (animCar.car.GetComponent<Rigidbody>() );
			DestroyImmediate (animCar.car.GetComponent<CarControl>() );
			DestroyImmediate (animCar.car.GetComponent<CarPhysics>() );
			DestroyImmediate (animCar.car.GetComponent<Collider>() );
			animCar.speed = 0;
			animCar.baseRot = Quaternion.Euler(0,0,0);
			animCar.scar.Update();
			cars.Add(animCar);
		}
	}

	void CreateCameras()
	{
		// One camera per full 400 units of spline, spread evenly: a 2100-unit spline gives 5
		// cameras 420 apart. Below 400 units the count is 0 and no camera is made.
		float distance = SplineCreator.Instance.spline.Length / (int) (SplineCreator.Instance.spline.Length / 400);
		float current = 0;
		cameras = new GameCamera[(int) (SplineCreator.Instance.spline.Length / 400)];
		int j = 0;
		int mask = 1 << LayerMask.NameToLayer("GroundForRay");
		while ( current < SplineCreator.Instance.spline.Length)
		{
			float ctf = SplineCreator.Instance.spline.DistanceToTF(current);
			current += distance;
			// Stops at the array size in case rounding leaves room for one more step.
			if ( j >= cameras.Length)
				break;
			cameras[j] = new GameObject("GameCamera").AddComponent<GameCamera>();

			cameras[j].transform.position = SplineCreator.Instance.spline.Interpolate(ctf) + Vector3.up * Random.Range(2f,6f);
			Quaternion rotation = SplineCreator.Instance.spline.GetOrientationFast(ctf);
			Vector3 direction = SplineCreator.Instance.spline.GetTangentFast(ctf);
			cameras[j].transform.rotation = rotation;
			cameras[j].zooming = true;
			cameras[j].goal_fov = 30;
			cameras[j].startTime = 2;
			cameras[j].endTime = 4;

			RaycastHit hit;
			// Casts down from 10 units above onto the GroundForRay layer; on a hit the camera is
			// rolled about the track tangent by the ground's slope angle and pushed sideways by -5
			// to 3 units.
			if ( Physics.Raycast( cameras[j].transform.position + Vector3.up * 10.0f, -Vector3.up,out hit, 100, mask) )
			{
				float angle = Mathf.Acos(Vector3.Dot(hit.normal, Vector3.up)) * Mathf.Rad2Deg;
				cameras[j].transform.Rotate(direction, angle,Space.World);
				cameras[j].transform.position += cameras[j].transform.right * Random.Range(-5f,3f);
			}
			
			// Cameras start inactive; FindCam passes the nearest one to CameraManager.
			cameras[j].gameObject.SetActive(false);
			j++;
		}
	}

	void InitCarsForEndlesMode()
	{

		// Built only when Awake found no child cameras.
		if ( cameras.Length == 0 )
			CreateCameras();

		for ( int i = 0; i < cars.Count; ++i)
		{
			Vector3 position;
			// Cars are 6 units apart, each pushed back an extra 0, 3 or 6 by i % 3: car 4 sits at
			// 27, car 5 at 36.
			position.z = i * 6 + i % 3 * 3;
			int lane = Random.Range(0, GameMode.Instance.racingLanes.Count);
			// Rerolls until the lane differs from the previous car's, so at least two racing lanes
			// are needed or this never ends.
			while ( lane == lastLane ) 
				lane = Random.Range(0, GameMode.Instance.racingLanes.Count);
			lastLane = lane;
			position.x = GameMode.Instance.racingLanes[lane].position;
			position.y = 0;
			// Only the Transform is changed, so the struct copy need not be written back.
			AnimCar t = cars[i];
			t.car.position = position;
			t.scar.SplineObject.GetComponentInChildren<CarEngineSound>().SwitchEngineState( EngineState.RPM );
			t.scar.SplineObject.GetComponentInChildren<CarEngineSound>().SetRPMGear(true);
		}
		FindCam();
	}

	private void UpdateCamera(GameObject o)
	{		
		o.transform.position += new Vector3(0,0, -5 * Time.deltaTime);
		cameraTimer += Time.deltaTime;
		if ( cameraTimer > 10)
		{
			cameraTimer = 0;
			o.transform.position = eventCameraPosition;
		}
	}

	void InitCarsForEventMode()
	{
		// The checkpoint's spline TF (0 to 1) is scaled by the spline length to get a distance,
		// used as the z of the first car.
		float checkpointDistance = SplineCreator.Instance.spline.GetNearestPointTF(SplineModePIT.Instance.firstCheckpoint.transform.position);
		checkpointDistance = SplineCreator.Instance.spline.Length * checkpointDistance;
		for (int i = 0; i < cars.Count; ++i)
		{
			AnimCar car = cars[i];
			Vector3 position;
			position.z = i * 5 + checkpointDistance;
			position.x = GameMode.Instance.allLanes[0].position + Random.Range(-0.75f, 0.75f);
			position.y = 0;
			car.car.position = position;
			// Cars are parked at an angle across the lane; baseRot keeps that angle so
			// UpdateEventGameMode can turn them straight as they pull away.
			car.car.rotation = Quaternion.LookRotation(new Vector3(1,0, 1.5f + Random.Range(-0.75f, 0.75f)));
			car.baseRot = car.car.rotation;
			car.car.GetComponent<SplineCar>().SplineObject.GetComponentInChildren<CarEngineSound>().SwitchEngineState( EngineState.idle );
			// Written back because AnimCar is a struct.
			cars[i] = car;
		}

		GameCamera cam = CreateGameCamera();
		

		// Four routes for the waiting camera; the last one is kept for after the input.
		CameraRout route = new CameraRout();
		Vector3 startPosition = cars[cars.Count-1].car.position + Vector3.up * 2;
		startPosition.x = GameMode.Instance.allLanes[3].position;
		startPosition.x = 8;
		route.SetRoute( startPosition, startPosition + new Vector3(0,0,-100), new Vector3(-1,0,0), 20);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		route = new CameraRout();
		startPosition.x = 8;
		route.SetRoute( startPosition, startPosition + new Vector3(0,0,-100), new Vector3(1,0,0), 10, cars[0].car, cars[cars.Count-1].car);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		route = new CameraRout();
		startPosition.x = cars[0].car.position.x;
		startPosition.y = 5;
		route.SetRoute( startPosition, startPosition + new Vector3(0,0,-100), new Vector3(0.1f,-1,0), 20);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		// No duration override, so this route lasts its full 10 seconds.
		route = new CameraRout();
		startPosition = cars[cars.Count-10].car.position;
		startPosition.y = 10;
		route.SetRoute( startPosition, startPosition + new Vector3(0,5,0), new Vector3(0.1f,-1,0), 10, cars[cars.Count-4].car, cars[cars.Count-1].car);
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		eventCameraPosition = startPosition;
		
		// The upper bound is exclusive, so the opening route is any but the last: with 4 routes,
		// 0, 1 or 2.
		CameraRout.current = Random.Range(0, cameraRouts.Count-1);
		cameraRouts[CameraRout.current].Reset();
		eventModeCamera.gameObject.GetComponent<SplineCar>().Update();

	}

	private GameCamera CreateGameCamera()
	{

		// Makes the rendered GameCamera active with no target, plus a separate EventIntroCamera
		// object that the routes move; a SplineCar flagged as a camera on that object lists the
		// GameCamera among its renderTransforms.
		GameCamera cam = new GameObject("CameraObject").AddComponent<GameCamera>();
		
		CameraManager.Instance.MakeActivCamera(cam.gameObject, null);
	
		cam.Reset(reset_fov:true);
		cam.SetTarget(null);
		cam.transform.rotation = Quaternion.Euler(0,0,0);
		cam.transform.position = Vector3.zero;

		eventModeCamera = new GameObject("EventIntroCamera");
		eventModeCamera.transform.position = cars[cars.Count-1].car.position + Vector3.up * 0.5f + cars[cars.Count-1].car.right * (-2.5f);
		eventModeCamera.transform.rotation = Quaternion.LookRotation(-Vector3.forward - Vector3.right);
		SplineCar scar = eventModeCamera.gameObject.AddComponent<SplineCar>();
		scar.camera = true;
		scar.renderTransforms.Add(cam.transform);

		return cam;
	}
	void InitCarsForMissionMode()
	{
		// As in event mode, the TF is scaled to a distance along the spline.
		float finishDistance = SplineCreator.Instance.spline.GetNearestPointTF(SplineCreator.Instance.finishLinePosition.position);
		finishDistance = SplineCreator.Instance.spline.Length * finishDistance;
		for (int i = 0; i < cars.Count; ++i)
		{
			Vector3 position;
			// Cars alternate between lanes 1 and 0, 4 units apart, with even-numbered cars pushed
			// 1.5 further and every car jittered by up to half a unit.
			position.z = i * 4 + ((i+1)%2) * 1.5f + Random.Range(-0.5f, 0.5f);
			position.x = GameMode.Instance.racingLanes[(i+1)%2].position - Random.Range(-0.25f, 0.25f);
			position.y = 0;
			cars[i].car.GetComponent<SplineCar>().SplineObject.GetComponentInChildren<CarEngineSound>().SwitchEngineState( EngineState.idle );
			cars[i].car.position = position;
		}

		for ( int i = 0; i < cars.Count; ++i)
		{
			Vector3 position = cars[i].car.position;	
			// Shifts the line so the last car stops 4 units before finishDistance plus one spline
			// length. Example: length 3000, finishDistance 500 and last z 157 give a shift of
			// 3339, putting the last car at 3496. The last car moves only in the final pass, so
			// every car gets the same shift.
			position.z+= SplineCreator.Instance.spline.Length - cars[cars.Count-1].car.position.z - 4 + finishDistance;
			cars[i].car.position = position;
			cars[i].scar.Update();
		}

		GameCamera cam = CreateGameCamera();

		Vector3 pos = cars[cars.Count-1].car.position;

		CameraRout route = new CameraRout();
		// Midway between racing lanes 0 and 1.
		pos.x = GameMode.Instance.racingLanes[0].position - (GameMode.Instance.racingLanes[0].position - GameMode.Instance.racingLanes[1].position) * 0.5f;
		pos.y = 1;
		route.SetRoute( pos, pos + new Vector3(0,0,-100), new Vector3(0,0,-1), 20);
		route.duration = 5;
		route.camera = eventModeCamera;
		route.Reset();
		cameraRouts.Add(route);

		route = new CameraRout();
		pos = cars[cars.Count / 2 - 1].car.position;
		pos.y+= 4;
		route.SetRoute( pos, pos + new Vector3(5,0,-10), new Vector3(0,0,-1), 20, cars[0].car, cars[cars.Count-1].car);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		route = new CameraRout();
		pos = cars[1].car.position;
		pos.y+= 4;
		route.SetRoute( pos, pos + new Vector3(5,0,100), new Vector3(0,0,1), 20);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		route = new CameraRout();
		pos = cars[cars.Count-1].car.position;
		pos.x = GameMode.Instance.racingLanes[0].position - (GameMode.Instance.racingLanes[0].position - GameMode.Instance.racingLanes[1].position) * 0.5f;
		pos.y = 8;
		route.SetRoute( pos, pos + new Vector3(0,10,-100), new Vector3(0,-10,1), 20);
		route.duration = 5;
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		route = new CameraRout();
		pos = cars[cars.Count / 2 - 1].car.position;
		pos.x = -5;
		pos.y = 2;
		// Aims from car 24 to car 32 of the 40, and keeps the full 10-second duration.
		route.SetRoute( pos, pos + new Vector3(10,10,10), new Vector3(0,0,-1), 10, cars[cars.Count-16].car, cars[cars.Count-8].car);
		route.camera = eventModeCamera;
		cameraRouts.Add(route);

		// As in event mode, the last of the five routes is never the opener.
		CameraRout.current = Random.Range(0, cameraRouts.Count-1);
		cameraRouts[CameraRout.current].Reset();
		eventModeCamera.gameObject.GetComponent<SplineCar>().Update();
	}

	void UpdateInfinitGameMode()
	{
		// The cars are not moved forward here; allDistance grows by 100 per second instead.
		introSpeed = 100;
		GameMode.Instance.allDistance += introSpeed * Time.deltaTime;

		// When car 0 passes z 900, every car shifts back 800 and allDistance gains 800 in the same
		// frame.
		bool resetPos = cars[0].car.position.z > 900;

		if (resetPos)
			GameMode.Instance.allDistance+=800;
		
		for ( int i = 0; i < cars.Count; ++i)
		{
			AnimCar t = cars[i];
			t.car.rotation = Quaternion.Euler(0,0,0);

			if ( resetPos )
			{
				t.car.position -= new Vector3(0,0,800);
			}
			CameraManager.Instance.RegisterDistance( cars[i].scar.getObject().transform.position );
			cars[i].scar.RotateWheels(introSpeed);
		}
		FindCam();
	}

	void UpdateEventGameMode()
	{

		// After the input, only the current route, the last one, keeps playing.
		if ( eventModeEnd )
		{
			cameraRouts[ CameraRout.current ].Update();
		}
		else
		{
			cameraRouts[ CameraRout.current ].Update();
			if ( cameraRouts[ CameraRout.current ].done )
			{
				// Cycles the waiting routes; reaching the last index wraps to 0, so the last route
				// plays only after the input. With 4 routes the order is 0, 1, 2, 0.
				CameraRout.current ++;
				if ( cameraRouts.Count - 1 == CameraRout.current )
					CameraRout.current = 0;
				cameraRouts[ CameraRout.current ].Reset();
			}
		}
		for ( int i = 0; i < cars.Count; ++i)
		{			
			if ( eventModeEnd  )
			{
				// Cars start from the back: the last car moves at once, and each other car starts
				// once the car behind it passes speed 10.
				if ( i == cars.Count - 1 || cars[i+1].speed > 10 )
				{
					AnimCar t = cars[i];
					Vector3 fwd = t.car.position;
					// Acceleration is 0.75 × (i + 1) per second squared: car 39 gains 30 per
					// second and reaches 10 in a third of a second, while car 0 gains 0.75.
					float acceleration = 75*0.1f*Time.deltaTime*(i+1)*0.1f;
					t.speed += acceleration;
					fwd += t.car.forward*t.speed*Time.deltaTime;
					t.car.position = fwd;
					// Turns the car from its parked angle to straight ahead as speed rises to 45;
					// Slerp clamps beyond that.
					t.car.rotation = Quaternion.Slerp(t.baseRot, Quaternion.Euler(0,0,0), t.speed / 45);
					cars[i] = t;
					cars[i].scar.RotateWheels(cars[i].speed);
				}
			}
			CameraManager.Instance.RegisterDistance( cars[i].scar.transform.position );
		}
	}

	void UpdateMissionGameMode()
	{
		if ( eventModeEnd  )
		{
			// introSpeed starts at 0, so mission cars stand still until the tap, then ramp up at 5 per
			// second to a cap of 100.
			introSpeed += 5 * Time.deltaTime;
			if ( introSpeed > 100)
				introSpeed = 100;

			cameraRouts[ CameraRout.current ].Update();
		}
		else
		{
			cameraRouts[ CameraRout.current ].Update();
			// Same route cycle as event mode.
			if ( cameraRouts[ CameraRout.current ].done )
			{
				CameraRout.current ++;
				if ( cameraRouts.Count - 1 == CameraRout.current )
					CameraRout.current = 0;
				cameraRouts[ CameraRout.current ].Reset();
			}
		}
		for ( int i = 0; i < cars.Count; ++i)
		{
			AnimCar t = cars[i];
			t.car.rotation = Quaternion.Euler(0,0,0);
			Vector3 fwd = t.car.position;
			// Cars further back run faster. At introSpeed = 100, car 0 moves 10 units per second and car 39
			// moves 400.
			float speed = introSpeed * (i+1) * 0.1f;
			fwd.z += speed*Time.deltaTime;
			t.car.position = fwd;
			CameraManager.Instance.RegisterDistance( cars[i].scar.transform.position );
			cars[i].scar.RotateWheels(speed);
		}
	}
	// Update is called once per frame
	void Update () {

		// The first frame builds the scene and hides the player car, its sound and the spawn
		// manager until the intro hands over.
		if ( init )
		{
			initialize();	

			GameMode.Instance.car.gameObject.SetActive(false);
			GameMode.Instance.splinecar.getObject().SetActive(false);
			GameMode.Instance.car.carSound.gameObject.SetActive(false);
			init = false;

			GameMode.Instance.spawnManager.ActivateAll(false, false);
			GameMode.Instance.spawnManager.gameObject.SetActive(false);
			GameMode.Instance.ChangeState( GameMode.eState.pre_intro );
		}

		if ( mode == eMode.eInf )
			UpdateInfinitGameMode();
		
		if (mode == eMode.eEvt)
			UpdateEventGameMode();

		if ( mode == eMode.eMis)
			UpdateMissionGameMode();
			
		if ( ! eventModeEnd )
		{
			// Fires on release; only the first release counts, since eventModeEnd then stays true.
			if ( Input.GetKeyUp(KeyCode.Space) || Input.GetMouseButtonUp(0) )
			{
				for ( int i = 0; i < cars.Count; ++i)
				{
					cars[i].car.GetComponent<SplineCar>().SplineObject.GetComponentInChildren<CarEngineSound>().SwitchEngineState( EngineState.RPM );
				}

				//if be in these modes then change something when press button or touch it
				if ( mode == eMode.eInf )
				{
					// Endless mode hands over immediately; this object is disabled inside, so
					// Update stops.
					EndEndlessInro();
					eventModeEnd = true;
				}
				
				else if ( ! eventModeEnd && mode == eMode.eEvt) 
				{
					eventModeEnd = true;
					// Three seconds of the last route before EndEventInro finishes.
					eventModeIntroEnding = 3;
					CameraRout.current = cameraRouts.Count- 1;
					cameraRouts[ CameraRout.current ].Reset();
					
				}
				else if ( ! eventModeEnd && mode == eMode.eMis)
				{
					eventModeEnd = true;
					eventModeIntroEnding = 3;
					CameraRout.current = cameraRouts.Count - 1;
					cameraRouts[ CameraRout.current ].Reset();
				}
			}
		}
		if ( eventModeEnd )
		{	
			// Runs every frame after the input; EndEventInro returns early until the countdown
			// reaches zero.
			if ( mode == eMode.eEvt)
			{
				EndEventInro();
			}
			else if ( mode == eMode.eMis )
			{
				EndEventInro();
			}
		}
		intro_timer -= Time.deltaTime;
	}

	private void EndEndlessInro()
	{
		// Same handover as EndEventInro, without the countdown or the start announcement.
		GameMode.Instance.ChangeState( GameMode.eState.intro );
		GameMode.Instance.car.gameObject.SetActive(true);
		GameMode.Instance.splinecar.getObject().SetActive(true);
		GameMode.Instance.car.carSound.gameObject.SetActive(true);

		GameMode.Instance.car.carSound.SwitchEngineState( EngineState.RPM );
		GameMode.Instance.car.carSound.SetRPMGear(true);
		

		if ( GameMode.Instance.spawnManager )
		{
			GameMode.Instance.spawnManager.ActivateAll(true, false);
			GameMode.Instance.spawnManager.gameObject.SetActive(true);
		}
		gameObject.SetActive(false);
		
		if ( CameraManager.Instance )
		{
			// If CameraManager shows no start camera, the race camera takes over directly and
			// player control is turned on here.
			if ( ! CameraManager.Instance.ActivateStartCamera() )
			{
				CameraManager.Instance.ActivateRacingCamera();
				GameMode.Instance.car.GetComponent<CarControl_Player>().SetControlEnabled(true);
				SplineCreator.Instance.SetDropTFForTime(5f);
			}
		}
		for ( int i = 0; i < cars.Count; ++i)
		{
			Destroy(cars[i].car.gameObject);
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Activates whichever camera is nearest to car 10, checked every frame. It needs at least one
	/// camera, or nearest stays -1.
	/// </summary>
	private void FindCam()
	{
		// Squared distances keep the same order as distances, so no square root is needed.
		float min = float.MaxValue;
		int nearest = -1;
		cars[10].scar.Update();
		Transform watchedCar = cars[10].scar.getObject().transform;
		for ( int i = 0; i < cameras.Length; ++i)
		{
			float sqrDistance = (cameras[i].transform.position - watchedCar.position).sqrMagnitude;
			if ( sqrDistance < min)
			{
				nearest = i;
				min = sqrDistance;
			}
		}
		CameraManager.Instance.MakeActivCamera(cameras[nearest].gameObject, watchedCar);
	}

	/// <summary>
	/// True once the player has ended the intro.
	/// </summary>
	public bool IsIntroEnding()
	{
		return eventModeEnd;
	}

	private void EndEventInro()
	{
		// Counts down the 3 seconds set at the input.
		eventModeIntroEnding -= Time.deltaTime;
		if (eventModeIntroEnding > 0)
			return;

		GameMode.Instance.ChangeState( GameMode.eState.intro );
		GameMode.Instance.car.gameObject.SetActive(true);
		GameMode.Instance.splinecar.getObject().SetActive(true);
		GameMode.Instance.car.carSound.gameObject.SetActive(true);

		GameMode.Instance.car.carSound.SwitchEngineState( EngineState.RPM );
		GameMode.Instance.car.carSound.SetRPMGear(true);
		

		if ( GameMode.Instance.spawnManager )
		{
			GameMode.Instance.spawnManager.ActivateAll(true, false);
			GameMode.Instance.spawnManager.gameObject.SetActive(true);
		}
		// Disabling this object stops further Update calls, so the handover runs once.
		gameObject.SetActive(false);
		
		if ( CameraManager.Instance )
		{
			if ( ! CameraManager.Instance.ActivateStartCamera() )
			{
				CameraManager.Instance.ActivateRacingCamera();
				GameMode.Instance.car.GetComponent<CarControl_Player>().SetControlEnabled(true);
				SplineCreator.Instance.SetDropTFForTime(5f);
			}
		}
		for ( int i = 0; i < cars.Count; ++i)
		{
			Destroy(cars[i].car.gameObject);
		}
		SoundManager.Play( SfxArrayEnum.Announce_Start );

		// Destroy takes effect only after the current frame's updates, so the cars are still
		// reachable in this loop.
		for ( int i = 0; i < cars.Count; ++i)
		{
			cars[i].car.GetComponent<SplineCar>().SplineObject.GetComponentInChildren<CarEngineSound>().SwitchEngineState( EngineState.RPM );
		}
	}
}
