/*
 * Drives the in-race heads-up display. Awake hides every HUD child except the tap-to-start label
 * and records each child's prior visibility. LateUpdate restores those children once the race
 * start animation is no longer active. Every LateUpdate frame it also copies fuel, damage and tire
 * state from GameMode into the gauges, blinks and voices low values, and refreshes the mission,
 * distance, score and lap text. It then runs the pit-button, escape-lane and pit-predictor updates
 * in that order. Blink latches, spotter-sound flags and the cached sign controller carry state
 * from frame to frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class HUDCanvas : MonoBehaviour
{
    [SerializeField]
    private Transform hudHolder;
    public Slider FuelGauge;
    public Slider DamageGauge;
    public Slider TiresGauge;
    public Slider FuelGaugePit;
    public Slider DamageGaugePit;
    public Slider TiresGaugePit;
    public Text Distance;
    public Text Score;
    public Text Lap;
    public Text Multiplier;
    public Image Clock;
    public RectTransform ClockTransform;
    public float countdown = 0f; // countdown fot the clocking
    public float countdownMax = 0f; // max countdown for the clocking
    float lastDamageState;
    public Animator rightTap;
    public Selectable fuel;
    public Selectable tire;
    public Selectable repair;
    public Text NearMiss;

    public GameObject EscapeLanes;
    public Image[] EscapeLane;
    
    RoadSignController signController;
    SplineCar playerSplineCar;

    public GameObject PitPredictor;
    public Text PitPredictorText;

    public Animator GaugePanelAnimation;

    public Text tapToStart;

    [SerializeField]
    GameObject missionCompletedFuckingness;
    [SerializeField]
    GameObject Top;
    [SerializeField]
    GameObject Bottom; 

    bool greenOn = false;

    Animator fuelAnim,
             damageAnim,
             tyreAnim;


    [SerializeField]
    Text missionText;
    [SerializeField]
    Text mission1;
    [SerializeField]
    Text mission2;
    [SerializeField]
    Text mission3;
    [SerializeField]
    GameObject mission1Check;
    [SerializeField]
    GameObject mission2Check;
    [SerializeField]
    GameObject mission3Check;
    [SerializeField]
    GameObject Missions;
    [SerializeField]
    GameObject slipstreamObject;
    [SerializeField]
    Image pitNumber;
    [SerializeField]
    Image pitNumberInPit;


    [SerializeField]
    GameObject buttonHolder;

    [SerializeField]
    Image predirectorSlider;


    [HideInInspector]
    public static MissiomProgressTutorial missionProgressTutorial;

    
    [SerializeField]
    GameObject waveFlag;

    /// <summary>
    /// Holds one entry per hudHolder child other than the tap-to-start label, in child order. The
    /// restore loop in LateUpdate walks the children in the same order, so the child list must not
    /// change between Awake and that restore.
    /// </summary>
    List<bool> visibilities = new List<bool>();

    [SerializeField]
    GameObject pauseObject;

    [SerializeField]
     GameObject[] debugObjects;

    public GameObject Warning;
    public Text ConsuptionWarning;
    public Text TireWarning;
    /// <summary>
    /// Each latch goes true on the frame its gauge first drops below 0.3 and stays true until the
    /// value rises above 0.3. This starts the low-level blink and plays its spotter sound once per
    /// drop rather than every frame.
    /// </summary>
    bool collisionChanged = false, fuelStateChanged = false, tireChanged = false;
    TrackMission trackMission;
    void Awake ()
    {
        CanvasManager.Instance.LocalizeTextFields(gameObject);

        NearMiss.gameObject.SetActive(false);
        ConsuptionWarning.text = Localization.GetString("HUDCanvas(Clone)::ConsumptionWarning");
        TireWarning.text = Localization.GetString("HUDCanvas(Clone)::TireWarning");
        Warning.gameObject.SetActive(false);
        PitPredictor.SetActive(false);

        fuelAnim   = FuelGauge.GetComponent<Animator>();
        damageAnim = DamageGauge.GetComponent<Animator>();
        tyreAnim   = TiresGauge.GetComponent<Animator>();
        // Mission lines are shown in mission mode. In track mode they are turned on below only for
        // a track mission that is still Incomplete.
        Missions.SetActive(GameMode.gameMode == eGameMode.eGM_Mission);

        if (GameMode.gameMode == eGameMode.eGM_Track)
        {
            // The as cast leaves trackMission null when the entry is not a TrackMission, and
            // LateUpdate then skips the track-mission text.
            trackMission = TrackMission.trackMissions[TuningManager.currentTrack.NameID] as TrackMission;
            if (trackMission != null)
            {
                if (trackMission.State == TrackMissionState.Incomplete)
                {
                    // A track mission has a single goal, so only the middle line is kept, and
                    // LateUpdate writes the distance goal into mission2.
                    missionText.text = "TASK";
                    Missions.SetActive(true);
                    mission1.gameObject.SetActive(false);
                    mission3.gameObject.SetActive(false);
                }
            }
        }

        DriverTuning driver = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
        pitNumber.sprite = driver.RaceNumberImage;
        pitNumberInPit.sprite = driver.RaceNumberImage;
        // Records each child's current visibility before hiding it, so the restore in LateUpdate
        // brings back the state the HUD was authored with.
        HideEverythingExeptTapToStart();
        if (debugObjects != null)
        {
            for (int i = 0; i < debugObjects.Length; i++)
            {
                debugObjects[i].SetActive(false);
            }
        }

        if (iPhoneXFix.IsiPhoneX)
        {
            GetComponent<Canvas>().worldCamera.fieldOfView = 81;
        }

        if (Warning != null)
        {
            Animator animator = Warning.GetComponent<Animator>();
            if (animator)
            {
                // The warning stays up for the length of the first clip on the Warning animator.
                // Without an animator, the 3-second default of consumptionWarningTime is kept.
                consumptionWarningTime = animator.runtimeAnimatorController.animationClips[0].length;
            }
        }
    }

    /// <summary>
    /// Children carrying a Camera component stay active but still get a visibility entry, so list
    /// indexes line up with the restore loop. The tap-to-start label is skipped both here and
    /// there, and is forced on at the end.
    /// </summary>
    void HideEverythingExeptTapToStart()
    {
        visibilities.Clear();
        for (int i = 0; i < hudHolder.childCount; i++)
        {
            Transform child = hudHolder.GetChild(i);
            if (child != tapToStart.transform)
            {
                visibilities.Add(child.gameObject.activeSelf);
                if (child.gameObject.GetComponent<Camera>() == null)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
        tapToStart.gameObject.SetActive(true);
    }

    /// <summary>
    /// Marks the easy, medium and hard objectives completed through their DebugComplated calls.
    /// </summary>
    public void CompalteAllMission()
    {
        Objectives.Instance.easy.DebugComplated();
        Objectives.Instance.medium.DebugComplated();
        Objectives.Instance.hard.DebugComplated();
    }

    public void BackToMenu()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main Menu");
        CanvasManager.Instance.DestroyHUDCanvas();
    }

    void LateUpdate()
    {
        // During the pit tutorial step, only the pit buttons the pit tutorial currently teaches
        // are shown. tutorial_enabled remembers that the tutorial ran, so once its canvas is gone
        // all three buttons are switched back on a single time.
        if (CanvasManager.Instance.IngameTutorialCanvas)
        {
            if (CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Pit)
            {
                PitTutorial pittutor = (CanvasManager.Instance.IngameTutorialCanvas.GetTutorialScript(IngameTutorial.eIngameTutorialSteps.eITS_Pit) as PitTutorial);
                // Each button is toggled only when its state differs from what the tutorial wants,
                // so SetActive is not called every frame.
                if (pittutor.IsFuelingTutorial() != fuel.gameObject.activeSelf)
                {
                    fuel.gameObject.SetActive(pittutor.IsFuelingTutorial());
                }

                if (pittutor.IsTyreChangeTutorial() != tire.gameObject.activeSelf)
                {
                    tire.gameObject.SetActive(pittutor.IsTyreChangeTutorial());
                }

                if (pittutor.IsrepairTutorial() != repair.gameObject.activeSelf)
                {
                    repair.gameObject.SetActive(pittutor.IsrepairTutorial());
                }
            }

            tutorial_enabled = true;
        }
        else
        {
            if (tutorial_enabled)
            {
                if (fuel.gameObject.activeSelf == false)
                {
                    fuel.gameObject.SetActive(true);
                } 
                if (tire.gameObject.activeSelf == false)
                {
                    tire.gameObject.SetActive(true);
                }
                if (repair.gameObject.activeSelf == false)
                {
                    repair.gameObject.SetActive(true);
                }
                tutorial_enabled = false;
            }
        }

        // The sliders are refreshed every frame, even while their blink animators are inactive.
        FuelGauge.value   = GameMode.Instance.tuning.gasState;
        DamageGauge.value = GameMode.Instance.tuning.damageState;
        TiresGauge.value  = GameMode.Instance.tuning.tireState;

        // Blink logic runs only while the gauge is active in the hierarchy. The first frame below
        // 0.3 turns the blink on, plays the low sound and sets the latch; any frame above 0.3
        // clears both. Exactly 0.3 matches neither branch and keeps the current state. Example:
        // fuel falling from 0.31 to 0.29 starts one blink and one sound, and refuelling to 0.5
        // stops the blink and rearms the latch.
        if(fuelAnim.gameObject.activeInHierarchy)
        {
            if(GameMode.Instance.tuning.gasState < 0.3f && !fuelStateChanged)
            {
                fuelAnim.SetBool("blinkOn", true);
                SoundManager.Play(SfxArrayEnum.Spot_FuelLow, -1);
                fuelStateChanged = true;
                
            }
            else if (GameMode.Instance.tuning.gasState > 0.3f)
            { 
                fuelAnim.SetBool("blinkOn",false);
                fuelStateChanged = false;
            }
        }

        // Damage uses the same latch pattern, with collisionChanged and its own low-damage sound.
        if (damageAnim.gameObject.activeInHierarchy)
        {
            if (GameMode.Instance.tuning.damageState < 0.3f && !collisionChanged)
            {
                damageAnim.SetBool("blinkOn",true);
                collisionChanged = true;
                SoundManager.Play(SfxArrayEnum.Spot_DamageLow, -1);
            }
            else if (GameMode.Instance.tuning.damageState > 0.3f)
            { 
                damageAnim.SetBool("blinkOn", false);
                collisionChanged = false;
            }
        }

        // Tires use the same latch pattern, with tireChanged and the low-tyre sound.
        if (tyreAnim.gameObject.activeInHierarchy)
        {
            if (GameMode.Instance.tuning.tireState < 0.3f && !tireChanged)
            {
                tyreAnim.SetBool("blinkOn", true);
                tireChanged = true;
                SoundManager.Play(SfxArrayEnum.Spot_TyreLow, -1);
            }
            else if (GameMode.Instance.tuning.tireState > 0.3f)
            {
                tyreAnim.SetBool("blinkOn", false);
                tireChanged = false;
            }
        }
        if (Missions.activeSelf)
        {
            if (GameMode.gameMode == eGameMode.eGM_Mission)
            {
                mission1Check.SetActive(Objectives.Instance.easy.completed);
                mission2Check.SetActive(Objectives.Instance.medium.completed);
                mission3Check.SetActive(Objectives.Instance.hard.completed);
                // Each line reads description (progress/target) with N0 digit grouping, and the
                // int cast truncates progress. For example, 1234.7 of 5000 shows as (1,234/5,000)
                // under a culture that uses comma separators. A completed objective turns green
                // and shows target/target.
                if (Objectives.Instance.easy.completed)
                {
                    mission1.color = Color.green;
                    mission1.text = Objectives.Instance.easy.GetDescription() + " (" + ((int)Objectives.Instance.easy.target).ToString("N0") + "/" + Objectives.Instance.easy.target.ToString("N0") + ")";
                }
                else
                {
                    mission1.text = Objectives.Instance.easy.GetDescription() + " (" + ((int)Objectives.Instance.easy.progress).ToString("N0") + "/" + Objectives.Instance.easy.target.ToString("N0") + ")";
                }

                if (Objectives.Instance.medium.completed)
                {
                    mission2.color = Color.green;
                    mission2.text = Objectives.Instance.medium.GetDescription() + " (" + ((int)Objectives.Instance.medium.target).ToString("N0") + "/" + Objectives.Instance.medium.target.ToString("N0") + ")";
                }
                else
                {
                    mission2.text = Objectives.Instance.medium.GetDescription() + " (" + ((int)Objectives.Instance.medium.progress).ToString("N0") + "/" + Objectives.Instance.medium.target.ToString("N0") + ")";
                }

                if (Objectives.Instance.hard.completed)
                {
                    mission3.color = Color.green;
                    mission3.text = Objectives.Instance.hard.GetDescription() + " (" + ((int)Objectives.Instance.hard.target).ToString("N0") + "/" + Objectives.Instance.hard.target.ToString("N0") + ")";
                }
                else
                {
                    mission3.text = Objectives.Instance.hard.GetDescription() + " (" + ((int)Objectives.Instance.hard.progress).ToString("N0") + "/" + Objectives.Instance.hard.target.ToString("N0") + ")";
                }
            }
            else if (trackMission != null)
            {
                // Any state other than Incomplete is shown as reached.
                if (trackMission.State != TrackMissionState.Incomplete)
                {
                    mission2.color = Color.green;
                    mission2.text = string.Format("Reach {0} yards ({1} / {2})", new object[] { trackMission.Goal.ToString("N0"), ((int)trackMission.Goal).ToString("N0"), trackMission.Goal.ToString("N0") });
                }
                else
                {
                    // While the mission is incomplete, progress is the race's yard distance,
                    // truncated to int, shown against the goal.
                    mission2.text = string.Format("Reach {0} yards ({1} / {2})", new object[] { trackMission.Goal.ToString("N0"), ((int)GameMode.Instance.raceStats.YardDistance).ToString("N0"), trackMission.Goal.ToString("N0") });
                }
            }
        }
        // The slipstream indicator appears only outside pit mode and when the strongest slipstream
        // effect exceeds 0.1.
        slipstreamObject.SetActive(!GameMode.Instance.carcontrol.GetPitmode() && SlipStreamEffect.bestEffect > 0.1f);
        
        // ShowPitButtons toggles the clock, so this block runs only while the pit buttons are
        // shown. The fill is the pit filling timer as a fraction of pitTime, e.g. 1.5 of 3 gives
        // half fill, and the pit copies of the gauges are updated alongside.
        if(Clock.gameObject.activeSelf)
        {
            countdown -= Time.unscaledDeltaTime;
            Clock.fillAmount = SplineModePIT.fillingTimer / SplineModePIT.pitTime;
            FuelGaugePit.value = GameMode.Instance.tuning.gasState;
            DamageGaugePit.value = GameMode.Instance.tuning.damageState;
            TiresGaugePit.value = GameMode.Instance.tuning.tireState;
        }
        lastDamageState = GameMode.Instance.tuning.damageState;
        Distance.text      = GameMode.Instance.raceStats.YardDistance.ToString("N0");
        // The {0:0} format rounds to a whole number, so a multiplier of 2.6 shows as 3x. Coins are
        // rounded the same way, behind a dollar sign.
        Multiplier.text    = string.Format("{0:0}x", GameMode.Instance.currentMultiplier); 
        Score.text         = string.Format("${0:0}", GameMode.Instance.raceStats.coins);
        Lap.text           = GameMode.Instance.lap.ToString();
        // The pit buttons are toggled only when pit status flips, so the pressed-button list is
        // replaced once on entry and once on exit.
        if (GameMode.Instance.IsInThePit() != buttonHolder.activeSelf)
        {
            ShowPitButtons(GameMode.Instance.IsInThePit());
        }
        CheckPressedPitButton();
        UpdateEscapeLanes();
        UpdatePitPredictor();

        if (RaceStartAnim.Instance)
        {
            // The tap label is hidden as the intro ends, unless a game-over reason is already set.
            if (RaceStartAnim.Instance.IsIntroEnding() && tapToStart.gameObject.activeSelf && GameMode.Instance.gameOverReasonTemp == GameMode.eGameOverReason.None)
            {
                tapToStart.gameObject.SetActive(false);
            }
            // Once the start animation component is no longer active and enabled, startAnimOver
            // lets the hidden children be restored from visibilities only once. j advances only
            // for children other than the label, mirroring how the list was filled.
            if (!RaceStartAnim.Instance.isActiveAndEnabled && !startAnimOver)
            {
                startAnimOver = true;
                int j = 0;
                for (int i = 0; i < hudHolder.childCount; i++)
                {
                    Transform child = hudHolder.GetChild(i);
                    if (child != tapToStart.transform)
                    {
                        child.gameObject.SetActive(visibilities[j]);
                        j++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Escape opens the pause screen only while the pause button is visible in the hierarchy, so
    /// HidePauseButton also turns off escape-to-pause.
    /// </summary>
    private void OnEscape()
    {
        if (pauseObject.activeInHierarchy)
        {
            ShowPause();
        }
    }

    /// <summary>
    /// The escape handler is added on enable and removed on disable, so a disabled HUD stops
    /// receiving escape presses.
    /// </summary>
    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(OnEscape);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(OnEscape);
    }

    private bool startAnimOver;
    private bool tutorial_enabled;
    AccidentTutorial accTutor;
    PitTutorial pitTutor;
    bool vis;
    bool accidentFlagInited = false;
    /// <summary>
    /// Reuses the tap-to-start label with the text TAP TO END, and changes nothing if the label is
    /// already showing.
    /// </summary>
    public void ShowTapToContinue()
    {
        if (!tapToStart.gameObject.activeSelf)
        {
            tapToStart.text = "TAP TO END";
            tapToStart.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Spotter-sound latches. Spot_PittingCar is set when the pit predictor first appears, and
    /// Spot_ClearPiLane when the consumption warning later plays its call. Both are cleared
    /// together once the car is out of the pit with both set.
    /// </summary>
    bool Spot_PittingCar = false, Spot_ClearPiLane = false;
    void UpdateEscapeLanes()
    {
        if (signController == null)
        {
            signController = GameMode.Instance.playerCarGameObject.GetComponent<RoadSignController>();
        }

        vis = GameMode.Instance.GetAccidentHeppening() && !GameMode.Instance.carcontrol.GetPitmode();

        // The accident tutorial script is looked up once and cached, and its TurnedGreen is called
        // whenever the escape lane goes green.
        if (CanvasManager.Instance.IngameTutorialCanvas && CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Accident && !accTutor)
        {
            accTutor = CanvasManager.Instance.IngameTutorialCanvas.GetTutorialScript(IngameTutorial.eIngameTutorialSteps.eITS_Accident) as AccidentTutorial;
        }

        if (vis)
        {
            // The yellow accident flag is waved once per accident, and only if UIRenderTexture has
            // no flag set. accidentFlagInited is cleared again after the signs have been removed.
            if (UIRenderTexture.Instance.flags == null && !accidentFlagInited)
            {
                ShowAccidwntFlag();
                accidentFlagInited = true;
            }
            // The escape lane starts yellow. It turns green when its closest car has crashed, is
            // avoiding or slowing down, or has a larger z than the furthermost accident car;
            // otherwise it stays yellow. Other lanes paint their HUD image red and take green or
            // red from greenOn. For lanes indexed before the escape lane, greenOn still holds the
            // value set on an earlier frame.
            for (int i = 0; i < 3; i++)
            {
                RoadSign sign = signController.roadsigns[i];
                if (i == GameMode.Instance.escapeLane)
                {
                    signController.SetAccidentSigns(sign, RoadSignState.yellow);
                    
                    CarPhysics escapeLaneCar = SpawnManager.Instance.GetClosestInlane(GameMode.Instance.escapeLane);

                    if (escapeLaneCar && escapeLaneCar.IsCrashed())
                    {
                        signController.SetAccidentSigns(sign, RoadSignState.green);
                        greenOn = true;
                        if (accTutor)
                            accTutor.TurnedGreen();
                    }
                    else if (escapeLaneCar && (escapeLaneCar.IsAvoiding() || escapeLaneCar.IsSlowingDown()))
                    {
                        signController.SetAccidentSigns(sign, RoadSignState.green);
                        greenOn = true;
                        if (accTutor)
                            accTutor.TurnedGreen();
                    }
                    else
                    {
                        if (GameMode.Instance.furthermostAccidentCar && escapeLaneCar)
                        {
                            if (escapeLaneCar.transform.position.z > GameMode.Instance.furthermostAccidentCar.transform.position.z)
                            {
                                signController.SetAccidentSigns(sign, RoadSignState.green);
                                greenOn = true;
                                if (accTutor)
                                    accTutor.TurnedGreen();
                            }
                            else
                            {
                                signController.SetAccidentSigns(sign, RoadSignState.yellow);
                                greenOn = false;
                            }
                        }
                        else
                        {
                            signController.SetAccidentSigns(sign, RoadSignState.yellow);
                            greenOn = false;
                        }
                    }
                }
                else
                {
                    EscapeLane[i].color = Color.red;
                    signController.SetAccidentSigns(sign, (greenOn ? RoadSignState.green : RoadSignState.red));
                }
            }
        }
        else if (signController.ActiveAccidentSigns)
        {
            // Signs are removed on the first frame after the accident ends. The flag latch is
            // reset on a later frame, once ActiveAccidentSigns reports none.
            signController.RemoveAccidentSigns();
        }
        else
        {
            accidentFlagInited = false;
        }
    }

    void UpdatePitPredictor()
    {
        if (signController == null)
        {
            signController = GameMode.Instance.playerCarGameObject.GetComponent<RoadSignController>();
        }            


        float pitIndist = GameMode.Instance.splinecar.GetPitInDistance();
        // The predictor is visible only when the pit-in distance is above 0 and at most 500, the
        // car is not pitting, and the first pit checkpoint is active. This local vis hides the
        // field of the same name.
        bool vis = pitIndist > 0 && pitIndist <= 500f && !GameMode.Instance.carcontrol.GetPit() && SplineModePIT.Instance.firstCheckpoint.gameObject.activeSelf;

        if (!pitTutor && CanvasManager.Instance.IngameTutorialCanvas && CanvasManager.Instance.IngameTutorialCanvas.GetStep() == IngameTutorial.eIngameTutorialSteps.eITS_Pit)
        {
            pitTutor = CanvasManager.Instance.IngameTutorialCanvas.GetTutorialScript(IngameTutorial.eIngameTutorialSteps.eITS_Pit) as PitTutorial;
        }

        // Checked before the SetActive below so the sound plays on the frame the predictor turns
        // on, and only once until the latches reset.
        if (vis && !PitPredictor.activeSelf && !Spot_PittingCar)
        {
            SoundManager.Play(SfxArrayEnum.Spot_PittingCar, -1);
            Spot_PittingCar = true;
        }

        if (vis != PitPredictor.activeSelf)
        {
            PitPredictor.SetActive(vis);

        }

        // Outside the pit, a finished pitting-then-clear sequence rearms both spotter calls.
        if (!GameMode.Instance.car.splineCar.InPit())
        {
            if (Spot_ClearPiLane && Spot_PittingCar)
            {
                Spot_PittingCar = false;
                Spot_ClearPiLane = false;
            }
        }

        if (vis)
        {
            // The text converts the distance with GameMode.YARD and truncates it. The fill grows
            // as the pit approaches: 400 gives 1 - 400/500 = 0.2, and 100 gives 0.8.
            PitPredictorText.text = (int)(pitIndist * GameMode.YARD) + " yd";
            predirectorSlider.fillAmount = 1 - (pitIndist / 500f);
            if (pitTutor)
            {
                pitTutor.ShowPitPredictorInfo();
                // Below 200, the tutorial gets its second hint as well as the first.
                if (pitIndist < 200)
                {
                    pitTutor.ShowPitPredictorInfo2();
                }
            }
        }
        else if (pitTutor && !Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_Pit] && !GameMode.Instance.carcontrol.GetPit())
        {
            // The pit tutorial fails when the predictor is hidden, the car is not pitting, and the
            // profile has not yet recorded the pit tutorial as done.
            pitTutor.TutorialFailed();
        }
    }

    public void HidePauseButton()
    {
        pauseObject.SetActive(false);
    }

    /// <summary>
    /// Hides the tutorial canvas, creates the pause canvas, destroys this HUD, and then toggles the
    /// game's pause state, in that order.
    /// </summary>
    public void ShowPause()
    {
        if(CanvasManager.Instance.IngameTutorialCanvas)
        {
            CanvasManager.Instance.IngameTutorialCanvas.gameObject.SetActive(false);
        }

        CanvasManager.Instance.CreatePauseCanvas();
        CanvasManager.Instance.DestroyHUDCanvas();
        GameLogic.PauseOrResumeButtonClicked();
    }


    /// <summary>
    /// Shows or hides the pit buttons, scales the gauge panel and toggles the clock. Each call
    /// replaces pressedPitButton with a fresh empty list.
    /// </summary>
    void ShowPitButtons(bool value)
    {
        buttonHolder.SetActive(value);
        pressedPitButton = new List<int>();
        GaugePanelAnimation.SetBool("scale", value);
        ClockTransform.gameObject.SetActive(value);
    }

    /// <summary>
    /// Filled from outside by the pit buttons; only the first entry is acted on.
    /// </summary>
    public List<int> pressedPitButton = new List<int>();

    /// <summary>
    /// Every frame while the list is non-empty, the first entry applies its service: 0 refuels by
    /// 1, 1 repairs tires by 1, and 2 repairs damage, while other values do nothing. The entry is
    /// not removed here, so it keeps applying until ShowPitButtons replaces the list.
    /// </summary>
    void CheckPressedPitButton()
    {
        if (pressedPitButton.Count > 0)
        {
            switch (pressedPitButton[0])
            {

                case 0:
                    GameMode.Instance.tuning.Refuel(1);
                    break;
                case 1:
                    GameMode.Instance.tuning.RepairTire(1);
                    break;
                case 2:
                    GameMode.Instance.tuning.RepairDamage();
                    break;
            }
        }
    }

    public Text CameraButtonText;
    /// <summary>
    /// Sets the button label to whatever StepRacingCamera returns after advancing the camera.
    /// </summary>
    public void ChangeCamera()
    {
        CameraButtonText.text = CameraManager.Instance.StepRacingCamera();
    }

    /// <summary>
    /// Every flag is shown on waveFlag with the wave position, wave animation and the same trailing
    /// arguments; only the flag type differs.
    /// </summary>
    void ShowAccidwntFlag()
    {
        UIRenderTexture.Instance.SetFlag(waveFlag, FlagTYpes.yellow, FlagPos.wave, true, FlagAnim.wave, 5);
    }

    public void ShowFinishFlag()
    {
        UIRenderTexture.Instance.SetFlag(waveFlag, FlagTYpes.checker, FlagPos.wave, true, FlagAnim.wave, 5);
    }

    public void ShowStarthFlag()
    {
        UIRenderTexture.Instance.SetFlag(waveFlag, FlagTYpes.green, FlagPos.wave, true, FlagAnim.wave, 5);
    }

    public void ShowRedFlag()
    {
        UIRenderTexture.Instance.SetFlag(waveFlag, FlagTYpes.red, FlagPos.wave, true, FlagAnim.wave, 5);
        // The red flag also stops the engine sound, and ShowEndFlag reuses this method.
        GameMode.Instance.car.carSound.SwitchEngineState(EngineState.stop);
    }

    public void ShowEndFlag()
    {
       ShowRedFlag();
    }

    /// <summary>
    /// Seconds the warning stays visible. Awake replaces this with the length of the Warning
    /// animator's first clip when one exists.
    /// </summary>
    float consumptionWarningTime = 3f;

    public void ShowConsuptionWarningGUI()
    {
        StartCoroutine(ShowConsuptionWarningCoroutine());
    }

    /// <summary>
    /// Toggles Warning only while CanvasManager still has a HudCanvas. WaitForSeconds uses scaled
    /// time, so the display lasts longer when Time.timeScale is lowered.
    /// </summary>
    IEnumerator ShowConsuptionWarningCoroutine()
    {
        if (CanvasManager.Instance.HudCanvas != null)
        {
            Warning.SetActive(true);
        }
        // Plays the clear-pit-lane call once, and only after the pitting-car call has played.
        if (!Spot_ClearPiLane && Spot_PittingCar)
        {
            SoundManager.Play(SfxArrayEnum.Spot_ClearPiLane, -1);
            Spot_ClearPiLane = true;
        }

        yield return new WaitForSeconds(consumptionWarningTime);

        if (CanvasManager.Instance.HudCanvas != null)
        {
            Warning.SetActive(false);
        }
    }

    /// <summary>
    /// Delegate type of the static missionProgressTutorial field.
    /// </summary>
    public delegate void MissiomProgressTutorial();

    public void ShowMissionCompletedGraphics()
    {
        // Shows the mission-completed object and hides the Top and Bottom groups.
        missionCompletedFuckingness.SetActive(true);
        Top.SetActive(false);
        Bottom.SetActive(false);
    }


}
