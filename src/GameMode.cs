using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One race: its state, the player car and the lanes, the distance, laps and loot, the accident
/// on a scheduled lap, the game over and the results. GameController makes it for each race
/// scene; Instance is null outside a race.
/// </summary>
public class GameMode : MonoBehaviour
{
	public enum eState { pre_intro, intro, ingame, pause, outro }

	public enum eGameOverReason { None, Gas, Tire, Piston, Finished, GivenUp }

	public static GameMode Instance;

	/// <summary>
	/// Set by the menu that starts the race.
	/// </summary>
	public static eGameMode gameMode;

	/// <summary>
	/// Yards in one world unit.
	/// </summary>
	public const float YARD = 1.0936f;

	public eState state = eState.pre_intro;
	/// <summary>
	/// gameOverReasonTemp is set the moment the race is lost or won; gameOverReason only once the
	/// outro is over and the results come.
	/// </summary>
	public eGameOverReason gameOverReason;
	public eGameOverReason gameOverReasonTemp;

	/// <summary>
	/// [0] is the pit lane, the others are the racing lanes from left to right.
	/// </summary>
	public List<LaneSetup> allLanes;
	public ItemPrefabs itemPrefabs;
	public SpawnManager spawnManager;
	public SlipStreamEffect slipstreamManager;
	public AccidentCollider AccidentCollider;
	public float baseSpeedMultiplier = 1f;
	/// <summary>
	/// Coins for overtaking a car, times currentMultiplier.
	/// </summary>
	public float LOOT_OVERTAKE = 10f;
	/// <summary>
	/// The pile-up starts at the first traffic car between x and y ahead of the player and takes
	/// every car up to accidentLength beyond it, except in the escape lane.
	/// </summary>
	public Vector2 accidentAhead = new Vector2(150f, 400f);
	public float accidentLength = 60f;
	public float accidentBrake = 1f;
	/// <summary>
	/// Seconds of outro before a tap ends the race.
	/// </summary>
	public float outroTime = 3f;

	[HideInInspector] public CarPhysics car;
	[HideInInspector] public CarControl_Player carcontrol;
	[HideInInspector] public SplineCar splinecar;
	[HideInInspector] public Tuning tuning;
	[HideInInspector] public GameObject playerCarGameObject;
	[HideInInspector] public CarCamera carCam;
	[HideInInspector] public List<FriendRecordElement> friendRecords = new List<FriendRecordElement>();
	/// <summary>
	/// Name and best distance of a Facebook friend, shown over the traffic car that will be where
	/// that distance is when the player gets there (CarPhysics picks the car).
	/// </summary>
	public Canvas friendMarkerPrefab;

	[HideInInspector] public List<LaneSetup> racingLanes;
	[HideInInspector] public float RoadMiddlePosition;
	/// <summary>
	/// The racing lane (0 based) left free by the accident.
	/// </summary>
	[HideInInspector] public int escapeLane;

	/// <summary>
	/// The player's distance along the track spline. It follows the car's forward travel, not the
	/// 800 unit moves back.
	/// </summary>
	[HideInInspector] public float allDistance;
	[HideInInspector] public SurvivalStats raceStats = new SurvivalStats();
	/// <summary>
	/// 0 until the start line; each milestone and each pit stop begins a lap.
	/// </summary>
	[HideInInspector] public int lap;
	[HideInInspector] public int currentMileStone = -1;

	[HideInInspector] public List<CarPhysics> accident_cars = new List<CarPhysics>();
	/// <summary>
	/// The nearest accident car still ahead of the player, and the furthest one.
	/// </summary>
	[HideInInspector] public CarPhysics closestAccidentCar;
	[HideInInspector] public CarPhysics furthermostAccidentCar;

	Dictionary<eRewardType, int> collectables = new Dictionary<eRewardType, int>();
	FriendRecordsContainer friends = new FriendRecordsContainer();
	List<FriendRecord> friendsInReach = new List<FriendRecord>();
	int lastMileStone = -1;
	float lastCarZ;
	int accidentLap = -1;
	bool accidentHappening;
	float outroTimer;
	bool tapShown;
	bool raceEnded;

	public Vector3 CarPos
	{
		get { return car.transform.position; }
	}

	public float currentMultiplier
	{
		get { return Mathf.Max(1, lap); }
	}

	void Awake()
	{
		Instance = this;
		carcontrol = FindObjectOfType<CarControl_Player>();
		playerCarGameObject = carcontrol.gameObject;
		car = carcontrol.GetComponent<CarPhysics>();
		splinecar = car.GetComponent<SplineCar>();
		tuning = car.GetComponent<Tuning>();
		carCam = FindObjectOfType<CarCamera>();

		racingLanes = allLanes.GetRange(1, allLanes.Count - 1);
		RoadMiddlePosition = (racingLanes[0].position + racingLanes[racingLanes.Count - 1].position) * 0.5f;

		baseSpeedMultiplier *= 1f + Tuning.speedBooster;
		CarPhysics.speedMultiplier = baseSpeedMultiplier;
		Objectives.Instance.Init();
	}

	void Start()
	{
		lastCarZ = car.transform.position.z;
		// The friends' best distances came from the server before the race was started.
		foreach (FacebookFriendStruct friend in FacebookManager.Instance.Friends)
		{
			if (!friend.itsMe && friend.score > 0)
			{
				friends.Add(friend.ID, friend.name, null, friend.image);
				friends.AddRecordForTierByPlayerID(friend.ID, 0, friend.score);
			}
		}
		friends.InitTier(0);
	}

	void OnDestroy()
	{
		Instance = null;
	}

	void Update()
	{
		float travelled = car.transform.position.z - lastCarZ;
		lastCarZ = car.transform.position.z;
		allDistance += travelled;
		raceStats.YardDistanceDelta = 0f;
		if (state == eState.ingame && gameOverReasonTemp == eGameOverReason.None)
		{
			raceStats.distance += travelled;
			raceStats.YardDistance = raceStats.distance * YARD;
			raceStats.YardDistanceDelta = travelled * YARD;
		}

		// Nothing else calls the player's physics. Moving the car back calls TransportOutroCar.
		if (car.gameObject.activeInHierarchy)
			car.Physics_Update();

		if (currentMileStone > lastMileStone)
		{
			lastMileStone = currentMileStone;
			StepLapCounter(false);
		}

		UpdateAccident();
		UpdateFriendMarkers();

		if (state == eState.ingame && gameOverReasonTemp == eGameOverReason.None && gameMode == eGameMode.eGM_Mission
			&& Objectives.Instance.easy.completed && Objectives.Instance.medium.completed && Objectives.Instance.hard.completed)
		{
			GameOver(eGameOverReason.Finished);
		}

		if (state == eState.outro)
			UpdateOutro();
	}

	void FixedUpdate()
	{
		if (car.gameObject.activeInHierarchy)
			car.Physics_FixedUpdate();
	}

	public void ChangeState(eState newState)
	{
		state = newState;
		if (newState == eState.ingame && CanvasManager.Instance.HudCanvas)
			CanvasManager.Instance.HudCanvas.ShowStarthFlag();
	}

	public bool IsOutro()
	{
		return state == eState.outro;
	}

	/// <summary>
	/// True while the car stands in the pit box.
	/// </summary>
	public bool IsInThePit()
	{
		return carcontrol.GetPitmode();
	}

	/// <summary>
	/// The start camera has run out: the racing camera takes over and the player steers.
	/// </summary>
	public void startCameraEnded()
	{
		CameraManager.Instance.ActivateRacingCamera();
		carcontrol.SetControlEnabled(true);
	}

	/// <summary>
	/// The pit lane passes the start line without its milestone, so a pit stop counts the lap.
	/// </summary>
	public void StepLapCounter(bool afterPitStop)
	{
		lap++;
		if (afterPitStop)
			raceStats.pit_lane_used++;
	}

	/// <summary>
	/// Pays only while racing: not in the intro, nor once the race is lost or won.
	/// </summary>
	public void giveLootByMilestone(Loot loot)
	{
		if (state == eState.ingame && gameOverReasonTemp == eGameOverReason.None)
			raceStats.coins += loot.coins * currentMultiplier;
	}

	public void AddCollectibleItem(eRewardType type, int amount)
	{
		int count;
		collectables.TryGetValue(type, out count);
		collectables[type] = count + amount;
	}

	/// <summary>
	/// A friend's best distance gets its marker once it comes within the traffic's reach ahead; the
	/// marker rides over the car chosen for it and hides when there is none (passed).
	/// </summary>
	void UpdateFriendMarkers()
	{
		friends.GetRecords(raceStats.distance, raceStats.distance + spawnManager.spawnDistance, ref friendsInReach, 0);
		foreach (FriendRecord record in friendsInReach)
		{
			Canvas marker = Instantiate(friendMarkerPrefab);
			marker.GetComponentInChildren<Text>().text = record.friend.name + " " + ((int)record.value).ToString("N0") + " yd";
			friendRecords.Add(new FriendRecordElement { record = record.value, name = record.friend.name, image = record.friend.photo, canvas = marker });
		}
		foreach (FriendRecordElement element in friendRecords)
		{
			element.canvas.gameObject.SetActive(element.closestEnemyCar != null);
			if (element.closestEnemyCar != null)
				element.canvas.transform.position = element.closestEnemyCar.position + Vector3.up * 3f;
		}
	}

	/// <summary>
	/// Called with the laps to the next pit; the accident comes on one of the laps before it.
	/// </summary>
	public void SetNextAccidentActivation(int laps)
	{
		accidentLap = lap + Random.Range(1, Mathf.Max(2, laps));
	}

	public bool GetAccidentHeppening()
	{
		return accidentHappening;
	}

	void UpdateAccident()
	{
		if (!accidentHappening)
		{
			if (accidentLap > 0 && lap >= accidentLap && state == eState.ingame && gameOverReasonTemp == eGameOverReason.None && !carcontrol.GetPit())
				StartAccident();
			return;
		}

		accident_cars.RemoveAll(c => c == null);
		float playerZ = car.transform.position.z;
		closestAccidentCar = furthermostAccidentCar = null;
		// The cars out of control (the pile-up, and those swerving out of the escape lane) skid to a halt.
		foreach (CarPhysics c in spawnManager.traffic)
		{
			if (!c.carControl.enabled)
				c.GetBody().drag = accidentBrake;
		}
		foreach (CarPhysics c in accident_cars)
		{
			float z = c.transform.position.z;
			if (furthermostAccidentCar == null || z > furthermostAccidentCar.transform.position.z)
				furthermostAccidentCar = c;
			if (z >= playerZ && (closestAccidentCar == null || z < closestAccidentCar.transform.position.z))
				closestAccidentCar = c;
		}

		// The accident zone goes along with the wrecks as they slide on and ends 10 past the last
		// one, so the player is out of it before the accident is over.
		if (furthermostAccidentCar != null)
			AccidentCollider.transform.position = new Vector3(RoadMiddlePosition, 0f, furthermostAccidentCar.transform.position.z + 10f - AccidentCollider.GetComponent<BoxCollider>().size.z * 0.5f);

		// Over once the player is 20 past the last car of the pile-up.
		if (furthermostAccidentCar == null || furthermostAccidentCar.transform.position.z < playerZ - 20f)
		{
			accidentHappening = false;
			accident_cars.Clear();
			closestAccidentCar = furthermostAccidentCar = null;
		}
	}

	/// <summary>
	/// Tried every frame of the accident lap until a traffic car is in reach.
	/// </summary>
	void StartAccident()
	{
		float playerZ = car.transform.position.z;
		CarPhysics first = null;
		foreach (CarPhysics c in spawnManager.traffic)
		{
			float ahead = c.transform.position.z - playerZ;
			if (c.carControl.enabled && ahead > accidentAhead.x && ahead < accidentAhead.y && (first == null || c.transform.position.z < first.transform.position.z))
				first = c;
		}
		if (first == null)
			return;

		escapeLane = (first.carControl.currentLane + Random.Range(1, racingLanes.Count)) % racingLanes.Count;
		float firstZ = first.transform.position.z;
		accident_cars.Clear();
		foreach (CarPhysics c in spawnManager.traffic)
		{
			float z = c.transform.position.z;
			if (c.carControl.enabled && z >= firstZ && z <= firstZ + accidentLength && c.carControl.currentLane != escapeLane)
			{
				c.Crash(Random.Range(0, 2) == 0 ? -1f : 1f);
				accident_cars.Add(c);
			}
		}
		AccidentCollider.transform.position = new Vector3(RoadMiddlePosition, 0f, firstZ + accidentLength * 0.5f);
		accidentHappening = true;
		accidentLap = -1;
	}

	public void TransportAccidentCollider(Vector3 shift)
	{
		AccidentCollider.transform.position -= shift;
	}

	/// <summary>
	/// Keeps the car z that the distance count (which runs on through the outro) compares with in
	/// step with the car being moved back.
	/// </summary>
	public void TransportOutroCar(Vector3 shift)
	{
		lastCarZ -= shift.z;
	}

	/// <summary>
	/// Gas and tyres coast the car to the pit lane side, the engine wrecks it, a finished mission
	/// takes a victory lap. The first reason wins.
	/// </summary>
	public void GameOver(eGameOverReason reason)
	{
		if (gameOverReasonTemp != eGameOverReason.None)
			return;
		gameOverReasonTemp = reason;
		ReportGameOverAnalyticsEvent(reason);
		SplineModePIT.Instance.gameOver();

		switch (reason)
		{
		case eGameOverReason.Gas:
			carcontrol.SlowDown(0f);
			break;
		case eGameOverReason.Tire:
			car.SmokeTire();
			carcontrol.SlowDown(0f);
			break;
		case eGameOverReason.Piston:
			car.FinalCrash();
			break;
		case eGameOverReason.Finished:
			carcontrol.SetControlEnabled(false);
			car.victoryLap = true;
			break;
		}

		HUDCanvas hud = CanvasManager.Instance.HudCanvas;
		if (hud)
		{
			hud.HidePauseButton();
			if (reason == eGameOverReason.Finished)
			{
				hud.ShowFinishFlag();
				hud.ShowMissionCompletedGraphics();
			}
			else
			{
				hud.ShowEndFlag();
			}
		}

		ChangeState(eState.outro);
		CameraManager.Instance.ActivateOutroCamera();
	}

	public void ReportGameOverAnalyticsEvent(eGameOverReason reason)
	{
		UpsightAdManager.Instance.RecordCustomEvent("race.end." + gameMode.ToString().ToLower().Substring(4) + "." + reason.ToString().ToLower() + "." + (int)raceStats.YardDistance);
	}

	void UpdateOutro()
	{
		outroTimer += Time.deltaTime;
		if (!tapShown && outroTimer >= outroTime)
		{
			tapShown = true;
			if (CanvasManager.Instance.HudCanvas)
				CanvasManager.Instance.HudCanvas.ShowTapToContinue();
		}
		else if (tapShown && !raceEnded && Input.GetMouseButtonUp(0))
		{
			EndRace();
		}
	}

	/// <summary>
	/// Books the race into the profile (event score, track task, best distance, counters, coins
	/// with the mission bonus and the pickups), saves, and shows the results.
	/// </summary>
	void EndRace()
	{
		raceEnded = true;
		gameOverReason = gameOverReasonTemp;
		CameraManager.Instance.ActivateEndCamera();
		Profile profile = Profile.Instance;

		List<Lootinfo> loot = null;
		SponsorEvent sponsorEvent = SponsoredEventManager.Instance.CurrentEvent;
		if (gameMode == eGameMode.eGM_Event && sponsorEvent != null)
		{
			loot = sponsorEvent.FinishRuningEvent(raceStats.YardDistance);
			if (!profile.notRewardedEvents.Contains(sponsorEvent.LeaderboardID))
				profile.notRewardedEvents += sponsorEvent.LeaderboardID + ";";
		}

		if (gameMode == eGameMode.eGM_Infinite)
		{
			TrackMission mission = TrackMission.trackMissions[TuningManager.currentTrack.NameID] as TrackMission;
			bool open = mission != null && mission.State == TrackMissionState.Incomplete;
			TrackMission.UpdateTrackMission();
			TrackMission.Save();
			if (open && mission.State == TrackMissionState.Complete)
				AddCollectibleItem(eRewardType.eRT_SC_TrackMission, mission.Reward);
		}

		if (raceStats.YardDistance > profile.survivalBest.YardDistance)
		{
			profile.survivalBest.YardDistance = raceStats.YardDistance;
			SetupManager.Instance.UpdateGlobalScore(raceStats.YardDistance);
			FacebookManager.Instance.UpdateScore(raceStats.YardDistance);
		}

		profile.raceCounter++;
		profile.sessionRaceCounter++;
		profile.racesBettwenPopups++;

		int coins = (int)raceStats.coins;
		int bonus = Mathf.RoundToInt(coins * profile.levelMultiplier);
		profile.AddSc(coins + bonus, false);
		foreach (KeyValuePair<eRewardType, int> item in collectables)
		{
			// The track task's cash is claimed later from the track list.
			switch (item.Key)
			{
			case eRewardType.eRT_SC:
				profile.AddSc(item.Value, false);
				break;
			case eRewardType.eRT_Chips:
				profile.AddChips(item.Value, false);
				break;
			case eRewardType.eRT_MonsterTicket:
				profile.monsterTickets = profile.monsterTickets + item.Value;
				break;
			}
		}
		SetupManager.Instance.SaveProfile();

		CanvasManager.Instance.DestroyHUDCanvas();
		CanvasManager.Instance.CreateResultsCanvas().Init((int)raceStats.YardDistance, coins, bonus, loot, collectables);
	}
}
