/*
 * Runs the main menu: opens the chosen sub-menu, hands out startup rewards and popups, and keeps
 * notification badges current. The static menuMode carries the chosen sub-menu across canvas
 * rebuilds: Start waits for CanvasManager and routes menuMode to a Show method. Each Show method
 * sets lastMenuMode and menuMode, switches the header currency and the 3D menu, and has
 * CanvasManager swap this canvas for the target one. Start also checks daily reward and welcome
 * gift timing on day numbers taken from server time, pays subscription and event rewards, and
 * shows a first-time tutorial. Update refreshes the sponsor banner and reruns CheckNotifiers every
 * frame, which also decides on a shop gift popup and whether the vending trailer is full.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// ranking shares leaderboard's value, so either name reaches the same switch case.
/// </summary>
public enum mainMenuState
{
    main,
    tracks,
    album,
    shop,
    activities,
    game,
    trailer,
    mission,
    eventmode,
    goals,
    leaderboard,
    options,
    avatar,
    ranking = leaderboard
}

public class MainMenuCanvas : MonoBehaviour {
    
    /// <summary>
    /// Static, so the mode chosen before this canvas is destroyed is the one the next instance
    /// opens in Start; other canvases set it too, e.g. MissionCanvas.BackToMenu sets main.
    /// </summary>
    public static mainMenuState menuMode = mainMenuState.main;

    public static mainMenuState lastMenuMode;

    [SerializeField]
    private GameObject sponsorMenu;

    [SerializeField]
    private GameObject eventModeDisable;

    [Space(10)]
    [SerializeField]
    private GameObject albumNotifier;
    [SerializeField]
    private GameObject crateNotifier;
    [SerializeField]
    private GameObject trailerNotifier;
    [SerializeField]
    private GameObject achievementNotifier;
    [SerializeField]
    private GameObject gambleNotifier;
    [SerializeField]
    private GameObject taskNotifier;
    [SerializeField]
    private GameObject shopNotifier;
    [SerializeField]
    private Image eventLogo;
    [SerializeField]
    private ProgressBar albumProgress;

    [SerializeField]
    private GameObject DebugPanel;

    private DateTime giftNotifTime;

    /// <summary>
    /// Static count of shop gift popups shown; it keeps the limit of one across rebuilt menu
    /// canvases.
    /// </summary>
    private static int popupCount;


    private void SetActiveSubMenu()
    {
        // options and avatar have no case and fall to default, which shows the main menu; tracks,
        // mission and eventmode also call CheckBlisterForSC.
        switch (menuMode)
        {
            case mainMenuState.main:
                ShowMain();
                break;
            case mainMenuState.tracks:
                ShowEndlessCanvas();
                Profile.Instance.CheckBlisterForSC();
                break;
            case mainMenuState.album:
                ShowAlbum();
                break;
            case mainMenuState.shop:
                CanvasManager.Instance.ShowShop(0);
                break;
            case mainMenuState.activities:
                ShowTasks();
                break;
            case mainMenuState.game:
                ShowGame();
                break;
            case mainMenuState.trailer:
                ShowTrailer();
                break;
            case mainMenuState.mission:
                MissionsMode();
                Profile.Instance.CheckBlisterForSC();
                break;
            case mainMenuState.eventmode:
                ShowEventCanvas();
				Profile.Instance.CheckBlisterForSC();
                break;
            case mainMenuState.goals:
                ShowAchievements();
                break;
            case mainMenuState.leaderboard:
                ShowLeaderboard();
                break;
            default:
                ShowMain();
                break;
        }
    }

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(OnEscape);
        SetAlbumProgress();
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(OnEscape);
    }

    private void Start()
    {
        StartCoroutine(SetActiveSubMenuEnum());

        Profile profile_ = Profile.Instance;

        // TimeSpan.Days of a DateTime's ticks is a whole day number counted from midnight, so
        // differences count calendar days: 23:00 one day and 01:00 the next differ by 1.
        int currentDaySnip_ = new TimeSpan(SetupManager.ServerTime.Ticks).Days;
        int lastDailyRewardDay_ = new TimeSpan(profile_.lastDailyReward.Ticks).Days;
        int firstStartDay_ = new TimeSpan(profile_.FirlstStart.Ticks).Days;

        // The daily reward calendar is due on a new day or when no reward day has started yet, but
        // it is shown only once tutorials 5, 7 and 8 are done; the popup race counter is reset
        // either way.
        if (currentDaySnip_ - lastDailyRewardDay_ >= 1 || profile_.currentDailyRewardDay == 0)
        {
            if (profile_.tutorials[5] && profile_.tutorials[7] && profile_.tutorials[8])
            {
                ShowDailyRewardCalendar();
            }
            profile_.racesBettwenPopups = 0;
        }
        else if (currentDaySnip_ - firstStartDay_ < 7)
        {
            if (currentDaySnip_ - lastDailyRewardDay_ >= 1 || profile_.welcomaGiftDays == 0)
            {   
                if (profile_.racesBettwenPopups > 0 && profile_.tutorials[5] && profile_.tutorials[7] && profile_.tutorials[8])
                {
                    CanvasManager.Instance.CreateWelcomeGiftCanvas(true);
                }
            }
        }

        GiveHcSubscriptionReward();
        GiveEventReward();

        // Tutorial 8 follows tutorial 7 and is skipped when returning to mission mode; the flag is
        // saved right away so it shows once.
        if (!profile_.tutorials[8] && profile_.tutorials[7] && menuMode != mainMenuState.mission)
        {
            ShowTutorial();
            profile_.tutorials[8] = true;
            SetupManager.Instance.SaveProfile();
        }

        if (DebugPanel != null)
        {
            DebugPanel.SetActive(false);
        }

        // Without a saved "Gift_Start" value, the current server time is used, so the shop
        // notifier stays off until server time passes it.
        giftNotifTime = new DateTime(Protection.ProtectedPlayerPrefs.GetLong("Gift_Start", SetupManager.ServerTime.Ticks));
        CheckNotifiers();
    }

    private void SetAlbumProgress()
    {
        if (albumProgress != null)
        {
            // Album progress adds up the general skill values plus the Performance of every pilot
            // and paint job, counting unlocked items towards the current value. Skills at 10 of
            // 40, and two pilots worth 5 each with one unlocked, give 15 of 50.
            float _unlockedValue = TuningManager.Instance.GetGeneralSkillSumValue();
            float _maxValueMax = TuningManager.Instance.GetGeneralSkillSumMaxValue();

            List<BaseTuning> _tunings = TuningManager.Pilots;
            foreach (BaseTuning tuning in _tunings)
            {
                float performance = tuning.Performance;
                _maxValueMax += performance;

                if (TuningManager.Instance.ItemUnlocked(tuning))
                {
                    _unlockedValue += performance;
                }
            }

            _tunings = TuningManager.PaintJobs;
            foreach (BaseTuning tuning in _tunings)
            {
                float performance = tuning.Performance;
                _maxValueMax += performance;

                if (TuningManager.Instance.ItemUnlocked(tuning))
                {
                    _unlockedValue += performance;
                }
            }

            albumProgress.MaxValue = _maxValueMax;
            albumProgress.CurrentValue = _unlockedValue;
        }
    }

    private IEnumerator SetActiveSubMenuEnum()
    {
        // Sub-menu routing calls into CanvasManager.Instance, so it waits frame by frame until
        // that instance exists.
        while (CanvasManager.Instance == null)
        {
            yield return null;
        }
        SetActiveSubMenu();
    }

    private void GiveEventReward()
    {
        SponsoredEventManager.Instance.GetNoneRewardedEventWithRank(result =>
        {
            // A null key means there is no event whose reward is still unpaid; otherwise the key
            // and value go to the reward popup.
            if (result.Key != null)
            {
                CanvasManager.Instance.CreateEventRewardPopupCanvas(result.Key, result.Value);
            }
        });
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }

    private void GiveHcSubscriptionReward()
    {
        // The subscription runs 30 days from its start and pays 80 gold at most once per server
        // day. After a payment at 15:00 on day 3, the last reward day is set to 00:00 on day 4, so
        // the next payment is due only after that. Once 30 days have passed, the second branch
        // switches the subscription off.
        if (Profile.Instance.HCsubscriptionStart.AddDays(30) >= SetupManager.ServerTime && SetupManager.ServerTime > Profile.Instance.HCsubscriptionLastRewardDay && Profile.Instance.hcSubscriptionActive)
        {
            Profile.Instance.AddGold(80);

            UpsightAdManager.Instance.RecordCustomEvent("resource.gold.gained.gold_subscription.80");

            DateTime _nextDay = SetupManager.ServerTime.AddDays(1);
            Profile.Instance.HCsubscriptionLastRewardDay = new DateTime(_nextDay.Year, _nextDay.Month, _nextDay.Day, 0, 0, 0);

            SetupManager.Instance.SaveProfile();
        }
        else if (Profile.Instance.HCsubscriptionStart.AddDays(30) < SetupManager.ServerTime && Profile.Instance.hcSubscriptionActive)
        {
            Profile.Instance.hcSubscriptionActive = false;

            SetupManager.Instance.SaveProfile();
        }
    }

    public void ShowDebugPanel()
    {
        CanvasManager.Instance.CreateDebugPanel();
    }

    public void ShowDailyRewardCalendar()
    {
        CanvasManager.Instance.CreateDailyRewardPopupCanvas(true);
    }

    void OnEscape()
    {
        // Escape asks for confirmation: the confirm button quits the application and the other
        // button closes the popup.
        CanvasManager.Instance.CreatePopupCanvas("Popup::Title_14", "Popup::Message_14", "Button::Yes", Application.Quit, CanvasManager.Instance.DestroyPopupCanvas, false, true);
    }

    public void ShowShopButton()
    {
        CanvasManager.Instance.ShowShop(0);
    }

    public void ShowAlbum()
    {
        // Reopening the current mode sets lastMenuMode to main, so lastMenuMode never equals the
        // mode being shown; ShowEventCanvas, ShowEndlessCanvas and MissionsMode follow the same
        // rule.
        if (menuMode == mainMenuState.album)
        {
            MainMenuCanvas.lastMenuMode = mainMenuState.main;
        }
        else
        {
            MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        }

        menuMode = mainMenuState.album;
        CanvasManager.Instance.CreateAlbumCanvas();
        CanvasManager.Instance.EnableMenu3d(false);
        CanvasManager.Instance.DestroyMainMenuCanvas();
    }

    public void ShowEventCanvas()
    {
        if (menuMode == mainMenuState.eventmode)
        {
            MainMenuCanvas.lastMenuMode = mainMenuState.main;
        }
        else
        {
            MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        }

        menuMode = mainMenuState.eventmode;

        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.monsterTicket);
        }

        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateEventCanvas();

        
        CanvasManager.Instance.EnableMenu3d(true);
    }

    public void ShowEndlessCanvas()
    {
        if (menuMode == mainMenuState.tracks)
        {
            MainMenuCanvas.lastMenuMode = mainMenuState.main;
        }
        else
        {
            MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        }

        menuMode = mainMenuState.tracks;

        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.energy);
        }

        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateTrackSelectionCanvas();

        CanvasManager.Instance.EnableMenu3d(true);
    }

    public void ShowTasks()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        // Here, and in the other Show methods without the check, the previous mode is recorded as
        // it is, even if it equals the new one.
        MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        menuMode = mainMenuState.activities;
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateDailyMissionCanvas();

        CanvasManager.Instance.EnableMenu3d(false);
    }

    public void ShowAchievements()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        menuMode = mainMenuState.goals;
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateAchievementCanvas();

        CanvasManager.Instance.EnableMenu3d(false);
    }

    public void ShowLeaderboard()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        menuMode = mainMenuState.leaderboard;
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateLeaderboardCanvas();

        CanvasManager.Instance.EnableMenu3d(false);
    }

    public void ShowOptions()
    {
        MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        menuMode = mainMenuState.options;
        CanvasManager.Instance.CreateOptionsCanvas();
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.EnableMenu3d(false);
    }

    public void ShowGame()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        // ShowGame changes menuMode but leaves lastMenuMode as it was.
        menuMode = mainMenuState.game;
        CanvasManager.Instance.EnableMenu3d(false);
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateCardGameCanvas();
    }

    public void ShowTrailer()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        menuMode = mainMenuState.trailer;
        CanvasManager.Instance.EnableMenu3d(false);
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateVendingTrailerCanvas();
    }

    public void ShowMain()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        // ShowMain keeps this canvas and only resets both modes and turns the 3D menu back on.
        MainMenuCanvas.lastMenuMode = mainMenuState.main;
        menuMode = mainMenuState.main;
        CanvasManager.Instance.EnableMenu3d(true);
    }

    private void Update()
    {
        // The banner sprite is looked up by name only while an event exists; sponsorMenu and
        // eventModeDisable are always shown opposite to each other.
        if (SponsoredEventManager.Instance.CurrentEvent != null)
            eventLogo.sprite = TuningManager.Instance.GetSpriteByNameID(SponsoredEventManager.Instance.CurrentEvent.BannerName);
        sponsorMenu.SetActive(SponsoredEventManager.Instance.CurrentEvent != null);
        eventModeDisable.SetActive(!sponsorMenu.activeSelf);
        CheckNotifiers();
    }

    public void MissionsMode()
    {
        if (menuMode == mainMenuState.mission)
        {
            MainMenuCanvas.lastMenuMode = mainMenuState.main;
        }
        else
        {
            MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        }

        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }

        menuMode = mainMenuState.mission;
        CanvasManager.Instance.DestroyMainMenuCanvas();
        CanvasManager.Instance.CreateMissionCanvas();
        CanvasManager.Instance.EnableMenu3d(true);
    }

    public void CheckNotifiers()
    {
        TuningManager tm = TuningManager.Instance;
        albumNotifier.SetActive(tm.IsGeneralSkillAvailable((int)Profile.Instance.Fragment));

        bool _crate = tm.lowCrate.CrateAvailable || tm.mediumCrate.CrateAvailable || tm.heavyCrate.CrateAvailable;
        crateNotifier.SetActive(_crate);
        achievementNotifier.SetActive(Profile.Instance.shouldNotifyAchievement > 0);
        gambleNotifier.SetActive(Profile.Instance.chips > 0 || Profile.Instance.IsFreeChipsAvailable());

        // The task badge shows when all three daily missions are complete and their reward has not
        // been claimed.
        bool _isTaskAval = Objectives.Instance.dailyMission3.completed && Objectives.Instance.dailyMission2.completed && Objectives.Instance.dailyMission1.completed && !Profile.Instance.dailyMissionClaimed;
        taskNotifier.SetActive(_isTaskAval);
        shopNotifier.SetActive(giftNotifTime < SetupManager.ServerTime);
        // The gift popup needs an active shop badge, no earlier popup, tutorial 8 done and an even
        // session race count above 2 (4, 6, ...); since Update calls this every frame, popupCount
        // keeps it from repeating.
        if (shopNotifier.activeSelf && popupCount < 1 && Profile.Instance.sessionRaceCounter % 2 == 0 && Profile.Instance.sessionRaceCounter > 2 && Profile.Instance.tutorials[8])
        {
            CanvasManager.Instance.CreatePopupCanvas("POPUP::INFO", "POPUP::GIFT", "POPUP::SHOWME", () => { CanvasManager.Instance.ShowShop(0); }, CanvasManager.Instance.DestroyPopupCanvas, false, true);
            popupCount++;
        }
        IsVendingTrailerFull();
    }

    private void IsVendingTrailerFull()
    {
        DateTime _emptiedAt = Profile.Instance.trailerTimeOfEmptying;
        int _trailerLevel = Profile.Instance.trailerLevel;
        // Storage is 500 plus 200 per level above 1: level 1 holds 500 and level 3 holds 900. It
        // fills linearly over 7200 seconds, and Mathf.Lerp clamps t to 0..1, so the count never
        // passes the maximum and is full after two hours at any level; one hour at level 1 gives
        // 250.
        int _maxStorage = 500 + 200 * (_trailerLevel - 1);
        TimeSpan _emptyTime = new TimeSpan(SetupManager.ServerTime.Subtract(_emptiedAt).Ticks);
        int _sodaCount = (int)Mathf.Lerp(0, _maxStorage, (float)_emptyTime.TotalSeconds / 7200f);
        trailerNotifier.SetActive(_sodaCount >= _maxStorage);
    }
}
