/*
 * Runs the in-race tutorial through a singleton. While idle, its Update picks the next lesson
 * (overtake, accident or pit), activates that lesson's TutorialScript GUI and returns to idle when
 * the lesson reports IsFinished. Between lessons it shows one-time hints for crashes, drafting,
 * near misses, pickups and mission progress. These hints pause the game through timeScale until a
 * tap after one second. Completion flags live in Profile.Instance. Static events from
 * NearMissTrigger, PickupItem and Objectives are hooked in Start and released in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorial : MonoBehaviour
{
	public enum eIngameTutorialSteps {
		eITS_Idle,		
		eITS_SelectControl,
		eITS_Overtake,
		eITS_Accident,
		eITS_Pit,
		eITS_Avatar,
		eITS_HUD,
		eITS_Crates,
		eITS_MainMenu,
		eITS_EndlessMenu,
		eITS_EventMenu,
		eITS_Album,
		eITS_Task,
		eITS_Trailer,
		eITS_Gamble,
		eITS_EventModeHUD,
		eIT_Finished,
		eITS_SelectAvatarClick = eITS_Avatar,
		eITS_HUDMission = eITS_HUD,
		eITS_HUDEventSlot = eITS_EventModeHUD
	}

	public enum eIngameTutorialMissionHudSteps { eITMHS_Mission }

	private eIngameTutorialSteps step = eIngameTutorialSteps.eITS_SelectControl;

	public static IngameTutorial Instance;

	/// <summary>
	/// Indexed by the eIngameTutorialSteps value. Aliases such as eITS_HUDMission share their base
	/// value and so use the same entry.
	/// </summary>
	[SerializeField]
	private TutorialScript[] TutorialStepGUI;
	private TutorialScript currentStep;

	bool accidentAndPitLessonsDone = false;

	/// <summary>
	/// Bit mask of the three pickup hints: 1|2|4 = 7, which matches the masks 1 &lt;&lt; type for
	/// type values 0, 1 and 2.
	/// </summary>
	public static int allcollected = 1 + 2 + 4;

	/// <summary>
	/// Tuning damage state from the previous frame. Update treats any change as a crash for the
	/// collision hint.
	/// </summary>
	float damageState;

	[SerializeField]
	private Text idleInfo;
	[SerializeField]
	private Image idlePanel;
	private float idleInfoTimer;

	private bool timeStopped;
	private bool stopped;
	
	bool origMuteSFX;

	/// <summary>
	/// Set by the mission progress event. Update shows the mission HUD at the next idle in-game
	/// frame.
	/// </summary>
	bool showMissionTutorialIfPossible;
	bool showMissionTutorialOn;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Destroys every step GUI, unhooks the static events and restores car control and timeScale 1,
	/// so destroying the tutorial does not leave the race paused.
	/// </summary>
	void OnDestroy()
	{
		for(int i=0; i<TutorialStepGUI.Length; i++){
			Destroy(TutorialStepGUI[i].gameObject);
		}

		NearMissTrigger.nearmissFeedback -= NearmissFeedback;
		PickupItem.itemPickedUp -= itemPickedUp;

		Objectives.missionProgressTutorial -= missionProgressTutorial;

		Instance = null;
		
		if(SetupManager.Instance)
			SetupManager.Instance.SaveProfile();

		CanvasManager.Instance.EnableGuiTutorialCanvas(false);

		if(GameMode.Instance)
			GameMode.Instance.carcontrol.SetControlEnabled(true);
		
		Time.timeScale = 1f;
	}

	// Use this for initialization
	void Start ()
	{
		Profile.Instance.tutorials [(int)eIngameTutorialSteps.eITS_SelectControl] = true;
		step = eIngameTutorialSteps.eITS_Idle;

		for (int i=0; i<TutorialStepGUI.Length; i++) {
			TutorialStepGUI [i].gameObject.SetActive (false);
		}

		currentStep = TutorialStepGUI[(int)step];
		
		damageState = 1f;

		idleInfo.gameObject.SetActive(false);

		// The near-miss and pickup hints are hooked up only after both the accident and pit
		// lessons are done.
		accidentAndPitLessonsDone = Profile.Instance.tutorials[(int)eIngameTutorialSteps.eITS_Accident] && Profile.Instance.tutorials[(int)eIngameTutorialSteps.eITS_Pit];

	
		if(!Profile.Instance.nearmissTutorial && accidentAndPitLessonsDone){
			NearMissTrigger.nearmissFeedback += NearmissFeedback;
		}
		
		if(Profile.Instance.pickupItemTutorial != allcollected && accidentAndPitLessonsDone){
			PickupItem.itemPickedUp += itemPickedUp;
		}

		if (!Profile.Instance.tutorials [(int)eIngameTutorialSteps.eITS_HUD]) {
			Objectives.missionProgressTutorial += missionProgressTutorial;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		int tutorialIndex = (int)step;
		switch (step) {
		case eIngameTutorialSteps.eITS_Idle:
			break;
		case eIngameTutorialSteps.eITS_SelectControl:
		case eIngameTutorialSteps.eITS_Overtake:
		case eIngameTutorialSteps.eITS_Accident:
		case eIngameTutorialSteps.eITS_Pit:
			// SetStep leaves the new step's GUI inactive. It is switched on here, and only for
			// these four lessons.
			if (!TutorialStepGUI [tutorialIndex].gameObject.activeSelf) {
				TutorialStepGUI [tutorialIndex].gameObject.SetActive (true);
			}
			break;
		case eIngameTutorialSteps.eIT_Finished:
		default:
			break;
		}

		// eIT_Finished has no GUI entry.
		if (step < eIngameTutorialSteps.eIT_Finished) {
			if (TutorialStepGUI[tutorialIndex].IsFinished()) {
				SetStep (eIngameTutorialSteps.eITS_Idle);
			}
		}

		// Lessons are chosen in priority order. Overtake comes first. Accident follows, only while
		// an accident is happening. Pit comes last, only when the first checkpoint is active and
		// the pit entry is 500 or less away or the car is already in the pit. Idle hints run only
		// when none of these applies.
		if (step == eIngameTutorialSteps.eITS_Idle && GameMode.Instance.state == GameMode.eState.ingame) {
			if (!TutorialStepGUI[(int)eIngameTutorialSteps.eITS_Overtake].IsFinished() && !Profile.Instance.tutorials[(int)eIngameTutorialSteps.eITS_Overtake] ) {
				SetStep (eIngameTutorialSteps.eITS_Overtake);
			} else if ((!TutorialStepGUI [(int)eIngameTutorialSteps.eITS_Accident].IsFinished() && GameMode.Instance.GetAccidentHeppening ()  && !Profile.Instance.tutorials [(int)eIngameTutorialSteps.eITS_Accident])) {
				SetStep (eIngameTutorialSteps.eITS_Accident);
			} else if ((!TutorialStepGUI [(int)eIngameTutorialSteps.eITS_Pit].IsFinished() && SplineModePIT.Instance.firstCheckpoint.gameObject.activeSelf && (GameMode.Instance.splinecar.GetPitInDistance () <= 500f || GameMode.Instance.carcontrol.GetPit ()) && !Profile.Instance.tutorials [(int)eIngameTutorialSteps.eITS_Pit] )) {
				SetStep (eIngameTutorialSteps.eITS_Pit);
			} else {
				// if the player has had a crash
				if(GameMode.Instance.tuning && !Profile.Instance.collidingTutorial && damageState != GameMode.Instance.tuning.damageState && GameMode.Instance.state == GameMode.eState.ingame){
					// Each hint resets the guard, so it cannot be dismissed during its first
					// second of unscaled time.
					idleInfoTimer = 1f;
					SetIdleInfo( Localization.GetString("HUDCanvas(Clone)::tutorialText.backgroundImage.TutorialObject.panel.TutorialCanvas(Clone).CanvasManager.CollideTutorial"), true, "CollideTutorial", 4);
					Profile.Instance.collidingTutorial = true;
				}

				// if the player drafted for the first time
				if(SlipStreamEffect.bestEffect > 0.15f && !Profile.Instance.draftingTutorial && accidentAndPitLessonsDone && GameMode.Instance.state == GameMode.eState.ingame){
					idleInfoTimer = 1f;
					SetIdleInfo( Localization.GetString("HUDCanvas(Clone)::tutorialText.backgroundImage.TutorialObject.panel.TutorialCanvas(Clone).CanvasManager(Clone).DraftingTutorial"), true, "DraftingTutorial", 4);
					Profile.Instance.draftingTutorial = true;
				}
				
				// This pause sets stopped directly instead of going through SetIdleInfo, so the
				// dismiss branch below also calls ShowMissionHUD again.
				if (showMissionTutorialIfPossible && GameMode.Instance.state == GameMode.eState.ingame) {
					idleInfoTimer = 1f;
					CanvasManager.Instance.HudCanvas.GetComponent <TutorialHider>().ShowMissionHUD ();

					Time.timeScale = 0f;
					GameMode.Instance.carcontrol.SetControlEnabled (false);
					stopped = true;
					showMissionTutorialOn = true;
					showMissionTutorialIfPossible = false;

				}
			}

			// Unscaled delta keeps this countdown running while timeScale is zero. Dismissing
			// calls SetIdleInfo with stopTime false, which restores timeScale 1 and clears
			// stopped. Outside the pit it also calls NoDamage.
			if (stopped) {
				idleInfoTimer -= Time.unscaledDeltaTime;
				if (Input.GetMouseButtonUp (0) || Input.GetKey (KeyCode.Escape)) {
					if (idleInfoTimer < 0f) {
						SetIdleInfo (string.Empty, false, null);
						GameMode.Instance.carcontrol.SetControlEnabled (true);
						if (showMissionTutorialOn) {
							CanvasManager.Instance.HudCanvas.GetComponent <TutorialHider>().ShowMissionHUD ();
							showMissionTutorialOn = false;
						}

					}
				}
			}
		}

		// Once all four idle hints are done, the Idle slot of the tutorials array is marked
		// complete.
		if (Profile.Instance.pickupItemTutorial == allcollected 
			&& Profile.Instance.nearmissTutorial
			&& Profile.Instance.collidingTutorial
			&& Profile.Instance.draftingTutorial)
		{
			Profile.Instance.tutorials [(int)eIngameTutorialSteps.eITS_Idle] = true;
		}
		
		if(GameMode.Instance.tuning){
			damageState = GameMode.Instance.tuning.damageState;
		}
		
		// Fires once per change: PopupOpened when timeScale reaches zero, PopupClosed when it
		// leaves zero.
		if(timeStopped != (Time.timeScale == 0f)){
			timeStopped = Time.timeScale == 0f;
			if(!timeStopped)
				PopupClosed();
			
			if(timeStopped)
				PopupOpened();
		}
	}
	
	/// <summary>
	/// Deactivates both the previous GUI and the new one and leaves activation to Update. Values at
	/// or past eIT_Finished clear currentStep.
	/// </summary>
	public void SetStep(eIngameTutorialSteps value)
	{
		if (!this.gameObject.activeSelf)
			this.gameObject.SetActive (true);

		step = value;
		
		if (currentStep)
			currentStep.gameObject.SetActive (false);
		
		if (step < eIngameTutorialSteps.eIT_Finished) {
			currentStep = TutorialStepGUI [(int)step];
			currentStep.gameObject.SetActive (false);
		} else {
			currentStep = null;
		}
	}
	
	/// <summary>
	/// Advances one enum value, clamped at eIT_Finished: 15 goes to 16, and 16 stays 16.
	/// </summary>
	void StepForward()
	{
		step++;
		
		if (step > eIngameTutorialSteps.eIT_Finished) {
			step = eIngameTutorialSteps.eIT_Finished;
		}
		
		SetStep (step);
	}
	
	public eIngameTutorialSteps GetStep()
	{
		return step; 
	}

	public TutorialScript GetTutorialScript(eIngameTutorialSteps script)
	{
		return TutorialStepGUI [(int)script];
	}

	void SetIdleInfo (string text, bool stopTime, string userID)
	{
		SetIdleInfo (text, stopTime, userID, 0);
	}

	/// <summary>
	/// With stopTime true, sets timeScale 0 and disables car control. With false, sets timeScale 1
	/// but leaves re-enabling control to the caller. NoDamage runs only on the move from paused to
	/// running, outside the pit.
	/// </summary>
	void SetIdleInfo (string text, bool stopTime, string userID, int locationID)
	{
		CanvasManager.Instance.EnableGuiTutorialCanvas(true);
		CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox (text, userID, locationID, "TAP TO CONTINUE", true);
		
		if (stopped && !stopTime && !GameMode.Instance.splinecar.InPit()) {
			GameMode.Instance.car.NoDamage ();
		}
		
		Time.timeScale = stopTime ? 0f : 1f;
		
		if(stopTime)
			GameMode.Instance.carcontrol.SetControlEnabled(false);
		
		stopped = stopTime;
	}
	
	/// <summary>
	/// Shown once: when idle and in-game, the handler unsubscribes itself and sets the profile
	/// flag. Otherwise it stays hooked for the next near miss.
	/// </summary>
	public void NearmissFeedback()
	{
		if (GameMode.Instance.state != GameMode.eState.ingame)
			return;

		if (step == eIngameTutorialSteps.eITS_Idle) {
			SetIdleInfo ("You can perform a Near Miss by making a real close takeover, which also gives you Cash.", true, "NearMissTutorial");
			idleInfoTimer = 1f;
			
			NearMissTrigger.nearmissFeedback -= NearmissFeedback;
			
			Profile.Instance.nearmissTutorial = true;
		}
	}
	
	/// <summary>
	/// Each reward type owns one bit. Example: flags 1 and type value 1 give mask 2, which is not
	/// yet set, so the hint shows and flags become 3. A later type value 2 gives mask 4, flags
	/// become 7, equal to allcollected, and the handler unsubscribes. Types outside the switch set
	/// their bit with no message.
	/// </summary>
	public void itemPickedUp(eRewardType type)
	{
		if (GameMode.Instance.state != GameMode.eState.ingame)
			return;
		
		if (step != eIngameTutorialSteps.eITS_Idle)
			return;
		
		int type_mask = 1 << (int)type;
		
		if ((Profile.Instance.pickupItemTutorial & type_mask) == type_mask) 
		{
			if(Profile.Instance.pickupItemTutorial == allcollected)
				PickupItem.itemPickedUp -= itemPickedUp;
			
			return;
		}
	
		if((Profile.Instance.pickupItemTutorial & type_mask) == 0){
			switch (type) {
			case eRewardType.eRT_Chips:
				SetIdleInfo ("You've just collected CHIPS. You can spend these in the CARD GAME and earn various items and cards.", true, "ChipsTutorial");
				idleInfoTimer = 1f;
				break;
			case eRewardType.eRT_MonsterTicket:
				SetIdleInfo ("You've just collected a NASCAR TICKET which you can take part on an EVENT with.", true, "MonsterTutorial");
				idleInfoTimer = 1f;
				break;
			case eRewardType.eRT_SC:
				SetIdleInfo ("You've just collected COINS.", true, "CoinsTutorial");
				idleInfoTimer = 1f;
				break;
			default:
				break;
			}
		}
		
		Profile.Instance.pickupItemTutorial |= type_mask;		
		
		if (Profile.Instance.pickupItemTutorial == allcollected) {
			PickupItem.itemPickedUp -= itemPickedUp;			
		}
	}
	
	public void PopupClosed()
	{
		// Mutes effects when effect_volume is 0.5 or less, so 0.5 mutes and 0.6 does not.
		bool mute = (Profile.Instance.effect_volume > 0.5f ? false : true);
		SoundManager.muteSFX(mute);

		SoundManager.Play(SfxArrayEnum.TutorialPopUP);
	}
	
	public void PopupOpened()
	{
		origMuteSFX = SoundManager.sfxMuted;
		SoundManager.muteSFX(true);

		SoundManager.Play(SfxArrayEnum.TutorialPopUP);
	}

	/// <summary>
	/// One-shot handler: it unsubscribes on the first progress event and defers the pause to the
	/// idle branch of Update.
	/// </summary>
	void missionProgressTutorial ()
	{
		Objectives.missionProgressTutorial -= missionProgressTutorial;
		
		showMissionTutorialIfPossible = true;
	}
}
