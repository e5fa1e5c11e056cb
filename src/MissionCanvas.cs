/*
 * Drives the mission screen: forwards crate, skip and buy actions to Objectives, saves the profile
 * after each one that succeeds, and starts mission races. StartMissionGameMode, while any of the
 * easy, medium or hard missions is incomplete, picks a random active track, records an analytics
 * event, tears down the menu canvases and opens the loading canvas for that track. The static
 * playCounter counts mission starts across canvas instances, and Start weighs it with profile
 * counters to choose between a mission hint popup, a shop offer popup and the first-time tutorial.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class MissionCanvas : MonoBehaviour {

    [SerializeField]
    private GameObject popupMissionBuy;

    [SerializeField]
    private GameObject popupBoxOpen;

    [SerializeField]
    private MissionWidget[] missionWidgets;

    /// <summary>
    /// The crate XP values are set in the inspector and exposed read-only through the properties
    /// below.
    /// </summary>
    [SerializeField]
    private int smallCrateXP = 0;

    [SerializeField]
    private int mediumCrateXP = 1;

    [SerializeField]
    private int largeCrateXP = 2;

    /// <summary>
    /// Static, so the count survives the canvas being destroyed when a race starts and rebuilt
    /// after it.
    /// </summary>
    private static int playCounter = 0;

    public int SmallCrateXP
    {
        get { return smallCrateXP; }
    }

    public int MediumCrateXP
    {
        get { return mediumCrateXP; }
    }

    public int LargeCrateXP
    {
        get { return largeCrateXP; }
    }

    public void ShowMissionPopup(MissionWidget mission)
    {
        popupMissionBuy.SetActive(true);
        popupMissionBuy.GetComponent<MissionBuyPopup>().Init(mission);
    }

    public void ShowBoxPopup(CrateSlot crateSlot)
    {
        popupBoxOpen.SetActive(true);
        popupBoxOpen.GetComponent<CratePopup>().Init(crateSlot);
    }

    public void AddCrateToSlot(int dif)
    {
        // The difficulty arrives from the UI as an int and is cast to eObjectiveDifficulty; the
        // profile is saved only when a crate was actually added.
        if (Objectives.Instance.GetCrateFromObjective((eObjectiveDifficulty)dif) == true)
        {
            SetupManager.Instance.SaveProfile();
        }
    }

    public void StartMissionGameMode()
    {
        if (!Objectives.Instance.easy.completed || !Objectives.Instance.medium.completed || !Objectives.Instance.hard.completed)
        {
            Profile.Instance.offerPopupEnable = true;
            playCounter++;
            List<RaceTrack> _trackList = new List<RaceTrack>();
            
            foreach (var track in TuningManager.Tracks)
            {
                if(track.IsActive == true)
                {
                    _trackList.Add(track);
                }
            }
            
            // Only active tracks are candidates, and the integer Random.Range excludes its upper
            // bound, so every index is valid.
            TuningManager.currentTrack = _trackList[UnityEngine.Random.Range(0, _trackList.Count)];

            string _naming = "engage.startRace.mission." + TuningManager.currentTrack.NameID.ToLower();
            // Whitespace is stripped from the event name, e.g. "Big Valley" gives
            // "engage.startRace.mission.bigvalley".
            _naming = Regex.Replace(_naming, @"\s+", "");

            if (UpsightAdManager.Instance != null)
            {
                UpsightAdManager.Instance.RecordCustomEvent(_naming);
            }

            CanvasManager.Instance.DestroyMissionCanvas();
            CanvasManager.Instance.DestroyHeaderCanvas();
            CanvasManager.Instance.DestroyMenu3d();
            // The game mode and mission flag are set and the profile saved before the loading
            // canvas is created for the chosen track.
            GameMode.gameMode = eGameMode.eGM_Mission;
            Objectives.Instance.mission = true;
            SetupManager.Instance.SaveProfile();
            CanvasManager.Instance.CreateLoadingCanvas(TuningManager.currentTrack);
        }
        else
        {
            CanvasManager.Instance.CreatePopupCanvas("Popup::Title_17","Popup::Message_17","Button::Ok", null, null, false, true);
        }
    }

    public void BackToMenu()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        MainMenuCanvas.menuMode = mainMenuState.main;
        CanvasManager.Instance.DestroyMissionCanvas();
        CanvasManager.Instance.CreateMainMenuCanvas();
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }

    public void SkipMission(int dif, int prize)
    {
        if (Objectives.Instance.ReplaceObjective((eObjectiveDifficulty)dif, prize))
        {
            // The widget at index dif is refreshed, so the array order must match the difficulty
            // numbers.
            missionWidgets[dif].InitMission();
            SetupManager.Instance.SaveProfile();
        }
    }

    public void Update()
    {
        // Crate timers are advanced every frame while this canvas is active.
        TuningManager.Instance.lowCrate.UpdateTime();
        TuningManager.Instance.mediumCrate.UpdateTime();
		TuningManager.Instance.heavyCrate.UpdateTime();
    }

    public void BuyMission(int dif, int prize)
    {
        if (Objectives.Instance.BuyObjective((eObjectiveDifficulty)dif, prize))
        {
            missionWidgets[dif].InitMission();
            SetupManager.Instance.SaveProfile();
        }
    }

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
    }

    private void Start()
    {
        Profile _p = Profile.Instance;

        // The mission hint popup shows on every second mission start (2, 4, ...), at most twice
        // per profile; playCounter of 0 means no mission has started yet.
        if (playCounter % 2 == 0 && _p.missionPopupCount < 2 && playCounter != 0)
        {
            _p.missionPopupCount++;
            SetupManager.Instance.SaveProfile();
            CanvasManager.Instance.CreatePopupCanvas("POPUP::INFO", "POPUP::MISSION", "POPUP::GOTIT", null, null, false, true);
        }
        // The offer popup needs a non-zero race count that is a multiple of 6, both popup counters
        // below 2 and offerPopupEnable, which StartMissionGameMode sets; clearing it here allows
        // one offer per mission start.
        if (_p.raceCounter % 6 == 0 && _p.adPopupCountPerSession < 2 && _p.raceCounter != 0 && _p.offerPopup < 2 && _p.offerPopupEnable && playCounter != 0)
        {
            _p.offerPopupEnable = false;
            _p.adPopupCountPerSession++;
            _p.offerPopup++;
            CanvasManager.Instance.CreatePopupCanvas("POPUP::BUYOFFER", "POPUP::OFFERDESCRIPTION", "Button::GoToShop", () => { CanvasManager.Instance.ShowShop(0); }, CanvasManager.Instance.DestroyPopupCanvas, false, true, "", true);
            SetupManager.Instance.SaveProfile();
        }

        // Tutorial 7 shows once, and MainMenuCanvas shows tutorial 8 only after this flag is set.
        if (!Profile.Instance.tutorials[7])
        {
            ShowTutorial();
            Profile.Instance.tutorials[7] = true;
            SetupManager.Instance.SaveProfile();
        }
    }
}
