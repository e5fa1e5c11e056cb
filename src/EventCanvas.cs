/*
 * Drives the sponsored event screen. Awake collects reward labels and player markers by child name
 * under the reward panel. Start may show popups based on play and race counters, then fills in the
 * name, dates, banner, reward amounts and track of SponsoredEventManager's current event. Update
 * redraws the timers and the three daily reward cards every frame. Opening the reward panel
 * fetches rank score tiers and marks the user's tier, while StartEvent and StartEventMode pick a
 * popup or launch the race. currEvent and trackInfo are set only in Start, so the panel and popup
 * handlers rely on Start having run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class EventCanvas : MonoBehaviour
{
    /// <summary>
    /// Event captured once in Start; it stays null when no event was current then, and Init,
    /// OnRewardPanelActivate and StartEvent's discount popup read it.
    /// </summary>
    private SponsorEvent currEvent;
    /// <summary>
    /// Stays null when Start found no current event, which makes StartEvent open the shop popup or
    /// nothing.
    /// </summary>
    private RaceTrack trackInfo;

    [SerializeField]
    private GameObject RewardCard;

    [SerializeField]
    private Text bestDistance;

    [SerializeField]
    private Text EventTimer;

    [Header("Panels")]
    [SerializeField]
    private AlbumItem CardPanel;

    [SerializeField]
    private GameObject EventPanel;

    [Space(8f)]
    [SerializeField]
    private RectTransform eventRaceinfoPanel;

    [SerializeField]
    private RectTransform eventRewardPanel;

    [Header("Race Panel")]
    [SerializeField]
    private Image trackImage;

    [SerializeField]
    private Image trackNameImage;

    [SerializeField]
    private Text eventName;

    [SerializeField]
    private Text eventDuration;

    [Header("Daily Rewards")]
    [SerializeField]
    private Text rewardRefreshTime;

    /// <summary>
    /// Indexed in Update by the rarity value cast to int, so every rarity value in use needs a slot
    /// here.
    /// </summary>
    [SerializeField]
    private Sprite[] raritySprite = new Sprite[4];

    [Space(8f)]
    [SerializeField]
    private ImageSet reward_1;

    [SerializeField]
    private ImageSet reward_2;

    [SerializeField]
    private ImageSet reward_3;

    [Space(8f)]
    [SerializeField]
    private Image claimed1;

    [SerializeField]
    private Image claimed2;

    [SerializeField]
    private Image claimed3;

    /// <summary>
    /// Depth-first walk under parent. Each child whose name matches adds the first Text found in
    /// itself or its children, and its subtree is not searched further; other children are searched
    /// recursively. The list order follows the hierarchy order, and Start maps that order onto
    /// reward index. A null parent adds nothing.
    /// </summary>
    private void GetRewardTexts(Transform parent, string name, List<Text> objects)
    {
        if (parent != null)
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform c = parent.GetChild(i);
                if (c.name == name)
                    objects.Add(c.GetComponentInChildren<Text>());
                else
                    GetRewardTexts(c, name, objects);
            }
    }
    /// <summary>
    /// Same walk as GetRewardTexts, but takes the Text on the matched object itself. This adds null
    /// when that object has none, which OnRewardPanelActivate skips.
    /// </summary>
    private void GetRewardDistanceTexts(Transform parent, string name, List<Text> objects)
    {
        if (parent != null)
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform c = parent.GetChild(i);
                if (c.name == name)
                    objects.Add(c.GetComponent<Text>());
                else
                    GetRewardDistanceTexts(c, name, objects);
            }
    }
    /// <summary>
    /// Same walk again, collecting the matched game objects themselves.
    /// </summary>
    private void GetGameObjectsByName(Transform parent, string name, List<GameObject> objects)
    {

        if (parent != null)
            for (int i = 0; i < parent.childCount; ++i)
            {
                Transform c = parent.GetChild(i);
                if (c.name == name)
                    objects.Add(c.gameObject);
                else
                    GetGameObjectsByName(c, name, objects);
            }

    }

    /// <summary>
    /// These lists are filled once in Awake in hierarchy order. Entry i is paired with reward i in
    /// Start and with rank tier i in OnRewardPanelActivate.
    /// </summary>
    private List<Text> scObjects = new List<Text>();
    private List<Text> hcObjects = new List<Text>();
    private List<Text> fragmentObjects = new List<Text>();
    private List<Text> distanceTexts = new List<Text>();
    /// <summary>
    /// Only the marker at the user's tier index is shown; all are hidden when that index is -1.
    /// </summary>
    private List<GameObject> markerObjects = new List<GameObject>();

    /// <summary>
    /// Awake runs before Start, so the label lists already exist when Start writes the reward
    /// amounts into them.
    /// </summary>
    private void Awake()
    {
        GetRewardTexts(eventRewardPanel, "SC", scObjects);
        GetRewardTexts(eventRewardPanel, "HC", hcObjects);
        GetRewardTexts(eventRewardPanel, "Fragment", fragmentObjects);
        GetRewardDistanceTexts(eventRewardPanel, "reachdistanceText", distanceTexts);
        GetGameObjectsByName(eventRewardPanel, "playermarker", markerObjects);
    }

    /// <summary>
    /// BackToMenu is an escape handler only while this canvas is enabled; OnDisable removes it
    /// again.
    /// </summary>
    private void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
    }
    private void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
    }

    /// <summary>
    /// Static, so the count is kept when this canvas is destroyed and recreated; StartEventMode
    /// adds one per event race started.
    /// </summary>
    private static int playCounter = 0;
    private void Start()
    {
        var profile = Profile.Instance;

        // Shows the event info popup when returning after every second event race (counter 2, 4,
        // …), and at most twice per saved profile. The playCounter != 0 test skips the first
        // visit. Example: counter 2 with eventPopupCount 0 shows it and saves the count as 1.
        if (playCounter % 2 == 0 && profile.eventPopupCount < 2 && playCounter != 0)
        {
            profile.eventPopupCount++;
            SetupManager.Instance.SaveProfile();
            CanvasManager.Instance.CreatePopupCanvas("POPUP::INFO", "POPUP::EVENT", "POPUP::GOTIT", null, null, false, true, string.Empty);
        }

        // The shop offer needs all of these: raceCounter a non-zero multiple of 6 (e.g. 12), fewer
        // than two ad popups this session, fewer than two offers in total, offerPopupEnable set,
        // and a return from an event race. Clearing offerPopupEnable limits the offer to once
        // until StartEventMode sets it again.
        if (profile.raceCounter % 6 == 0 && profile.adPopupCountPerSession < 2 && profile.raceCounter != 0 && profile.offerPopup < 2 && profile.offerPopupEnable && playCounter != 0)
        {
            profile.offerPopupEnable = false;
            profile.offerPopup++;
            profile.adPopupCountPerSession++;
            CanvasManager.Instance.CreatePopupCanvas("POPUP::BUYOFFER", "POPUP::OFFERDESCRIPTION", "Button::GoToShop", () => {
                CanvasManager.Instance.ShowShop(0, 0);
            }, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Empty, true);
            SetupManager.Instance.SaveProfile();
        }

        // The screen always opens on race info, with the reward panel hidden.
        OnRacePanelActivate();

        // With no event, the labels keep their scene text and trackInfo stays null.
        currEvent = SponsoredEventManager.Instance.CurrentEvent;
        if (currEvent != null)
        {
            // Init starts an asynchronous score request; the setup below runs without waiting for
            // it.
            Init();

            eventName.text = currEvent.Name;

            DateTime start = currEvent.Start;
            DateTime end = currEvent.End;
            // Month.day.year on each side, with no zero padding.
            eventDuration.text = string.Format("{0}.{1}.{2} - {3}.{4}.{5}",
                start.Month, start.Day, start.Year,
                end.Month, end.Day, end.Year);

            trackNameImage.sprite = TuningManager.Instance.GetSpriteByNameID(currEvent.BannerName);

            // Reward i fills the i-th label of each list, and labels past the reward count keep
            // their old text. Example: 2 rewards and 3 SC labels leave the third SC label
            // unchanged.
            int count = currEvent.Rewards.Count;
            for (int i = 0; i < scObjects.Count; ++i)
                if (count > i)
                    scObjects[i].text = currEvent.Rewards[i].RewardSC.ToString("N0");
            for (int i = 0; i < hcObjects.Count; ++i)
                if (count > i)
                    hcObjects[i].text = currEvent.Rewards[i].RewardHC.ToString("N0");
            for (int i = 0; i < fragmentObjects.Count; ++i)
                if (count > i)
                    fragmentObjects[i].text = currEvent.Rewards[i].RewardFragment.ToString();

            // If no track has the event's PrefabName, trackImage stays unset and trackInfo stays
            // Tracks[0], the track StartEventMode races then.
            trackInfo = TuningManager.Tracks[0];
            // The first track whose PrefabName equals the event's TrackName wins.
            for (int i = 0; i < TuningManager.Tracks.Count; ++i)
            {
                RaceTrack track = TuningManager.Tracks[i];
                if (track.PrefabName == currEvent.TrackName)
                {
                    trackImage.sprite = track.TrackEndlessSprite;
                    trackInfo = track;
                    break;
                }
            }
        }

        // The tutorial shows only the first time; flag 10 is then saved in the profile.
        if (!Profile.Instance.tutorials[10])
        {
            ShowTutorial();
            Profile.Instance.tutorials[10] = true;
            SetupManager.Instance.SaveProfile();
        }
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }

    /// <summary>
    /// Shows the connection panel until the score request answers. On success it hides the panel
    /// and writes the best score with thousands separators plus " yd", or "0 yd" when the user has
    /// no entry. On failure the server error panel retries by calling Init again.
    /// </summary>
    private void Init()
    {
        SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
        currEvent.GetUserScore(delegate (bool success)
        {
            if (success)
            {
                SetupManager.Instance.ShowPanel(ActivePanel.None);
                // Checked again inside the callback because it may run later, after this state has
                // changed.
                if (currEvent != null && bestDistance != null)
                    bestDistance.text = (currEvent.UserLeaderboardEntry != null) ? bestDistance.text = currEvent.UserLeaderboardEntry.Score.ToString("N0") + " yd" : bestDistance.text = "0 yd";
            }
            else
                SetupManager.Instance.ShowServerErrorPanel(Init);
        });
    }

    /// <summary>
    /// Reads the live current event rather than currEvent each frame, so timers, cards and claimed
    /// marks follow changes while the screen is open.
    /// </summary>
    private void Update()
    {
        SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
        if (evt != null)
        {
            rewardRefreshTime.text = evt.TimeUntilNextDailyReward;
            EventTimer.text = evt.TimeUntilEnd;

            BaseTuning[] rewards = evt.DailyRewards;
            // There are exactly three cards: idx 0, 1 and 2 map to reward_1, reward_2 and
            // reward_3, so DailyRewards and DailyRevardScores are read at indices 0 to 2.
            for (int idx = 0; idx < 3; ++idx)
            {
                ImageSet set = idx == 0 ? reward_1 : (idx == 1 ? reward_2 : reward_3);
                // Sprites that don't fit the reward type are set to null, so a card that showed a
                // driver doesn't keep that image for a paint job.
                set.driverImage.sprite = rewards[idx].Type == eTuningType.Driver ? ((DriverTuning)rewards[idx]).DriverImage : null;
                set.driverRacenumberImage.sprite = rewards[idx].Type == eTuningType.Driver ? ((DriverTuning)rewards[idx]).RaceNumberImage : null;
                set.carPaint.sprite = rewards[idx].Type == eTuningType.Paint ? ((PaintjobTuning)rewards[idx]).PaintJobImage : null;
                set.Type = rewards[idx].Type;
                set.driverName.text = rewards[idx].NameID;
                set.Tier.text = rewards[idx].Tier.ToString();
                set.rarity.sprite = raritySprite[(int)rewards[idx].Rarity];
            }
            reward_1.distanceText.text = evt.DailyRevardScores[0].ToString("N0") + " yd";
            reward_2.distanceText.text = evt.DailyRevardScores[1].ToString("N0") + " yd";
            reward_3.distanceText.text = evt.DailyRevardScores[2].ToString("N0") + " yd";

            // Whole days since DateTime's tick origin for the server time, used as the day number
            // for availability checks.
            var daycount = new TimeSpan(SetupManager.ServerTime.Ticks).Days;
            // The claimed overlay is shown when the reward is not available for that day.
            claimed1.gameObject.SetActive(!evt.IsRewardAvailable(rewards[0], daycount));
            claimed2.gameObject.SetActive(!evt.IsRewardAvailable(rewards[1], daycount));
            claimed3.gameObject.SetActive(!evt.IsRewardAvailable(rewards[2], daycount));
        }
    }

    /// <summary>
    /// Ignores indices at or past DailyRewards.Length. Otherwise it swaps the event panel for the
    /// card panel showing that reward and adds OnCardPanelBack as an escape handler.
    /// </summary>
    public void OnDailyRewardClick(int index)
    {
        SponsorEvent evt = SponsoredEventManager.Instance.CurrentEvent;
        if (evt != null && evt.DailyRewards.Length > index)
        {
            BaseTuning reward = evt.DailyRewards[index];
            CardPanel.Tuning = reward;

            EventPanel.gameObject.SetActive(false);

            CardPanel.gameObject.SetActive(true);
            CanvasManager.Instance.escapeDelegates.Add(OnCardPanelBack);

            // Marks the objectives flag that a card was viewed, but only when Objectives exists.
            if (Objectives.Instance != null)
                Objectives.Instance.cardWatched = true;
        }
    }
    /// <summary>
    /// Undoes OnDailyRewardClick, including removing its escape handler, so each open and close
    /// adds and removes one handler.
    /// </summary>
    public void OnCardPanelBack()
    {
        CanvasManager.Instance.escapeDelegates.Remove(OnCardPanelBack);

        CardPanel.gameObject.SetActive(false);
        EventPanel.gameObject.SetActive(true);
    }

    public void OnRacePanelActivate()
    {
        eventRaceinfoPanel.gameObject.SetActive(true);
        eventRewardPanel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Switches to the reward panel and, if an event exists, asks FirebaseManager for the event
    /// leaderboard's rank score tiers.
    /// </summary>
    public void OnRewardPanelActivate()
    {
        eventRaceinfoPanel.gameObject.SetActive(false);
        eventRewardPanel.gameObject.SetActive(true);

        // No event at Start: there are no rank tiers to fetch.
        if (currEvent == null)
            return;
        SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
        FirebaseManager.Instance.GetRankScores(currEvent.LeaderboardServerID,
            Profile.DRIVERS_SCORE_RATE, Profile.ROOKIES_SCORE_RATE,
            delegate (List<float> result)
            {
                // A null result means failure; the error panel retries by calling this method,
                // which repeats the panel switch.
                if (result != null)
                {
                    SetupManager.Instance.ShowPanel(ActivePanel.None);

                    // idx is the first tier at or below the user's score, result.Count if none, or
                    // -1 with no entry. Example: tiers 5000, 3000 and 1000 with a score of 3200
                    // give idx 1.
                    int idx = -1;
                    if (currEvent.UserLeaderboardEntry != null)
                    {
                        idx = result.Count;
                        for (int i = 0; i < result.Count; ++i)
                        {
                            if (result[i] <= currEvent.UserLeaderboardEntry.Score)
                            {
                                idx = i;
                                break;
                            }
                        }
                    }
                    // Labels past the number of returned tiers show N/A.
                    for (int i = 0; i < distanceTexts.Count; ++i)
                    {
                        if (distanceTexts[i] != null)
                            distanceTexts[i].text = i < result.Count ? result[i].ToString("N0") + " yd" : "N/A";
                    }

                    // idx equal to result.Count lights a marker only when there are more markers
                    // than tiers.
                    for (int i = 0; i < markerObjects.Count; ++i)
                    {
                        if (markerObjects[i] != null)
                            markerObjects[i].SetActive(i == idx);
                    }
                }
                else
                    SetupManager.Instance.ShowServerErrorPanel(OnRewardPanelActivate);
            }
        );
    }
    /// <summary>
    /// Replaces this screen with the options canvas and turns off the 3D menu.
    /// </summary>
    public void ShowOptions()
    {
        CanvasManager.Instance.CreateOptionsCanvas();
        CanvasManager.Instance.DestroyEventCanvas();
        CanvasManager.Instance.EnableMenu3d(false);
    }

    /// <summary>
    /// Acts only when an event is current. It re-arms the offer popup, counts the play for Start's
    /// checks, removes the menu canvases, sets event mode, starts the event run and loads the
    /// matching track.
    /// </summary>
    public void StartEventMode()
    {
        if (SponsoredEventManager.Instance.CurrentEvent != null)
        {
            Profile.Instance.offerPopupEnable = true;
            playCounter++;
            CanvasManager.Instance.DestroyMainMenuCanvas();
            CanvasManager.Instance.DestroyMenu3d();
            CanvasManager.Instance.DestroyHeaderCanvas();
            GameMode.gameMode = eGameMode.eGM_Event;
            SponsoredEventManager.Instance.CurrentEvent.StartRuningEvent();

            TuningManager.currentTrack = null;

            // With no PrefabName match, index stays 0, the same fallback trackInfo uses in Start.
            int index = 0;
            for (int i = 0; i < TuningManager.Tracks.Count; i++)
            {
                if (TuningManager.Tracks[i].PrefabName == SponsoredEventManager.Instance.CurrentEvent.TrackName)
                {
                    index = i;
                    break;
                }
            }

            TuningManager.currentTrack = TuningManager.Tracks[index];

            // Analytics event name built from the lower-cased track NameID; the regex strips all
            // whitespace, so "Red Hill" gives engage.startRace.event.redhill.
            string engagement = "engage.startRace.event." + TuningManager.currentTrack.NameID.ToLower();
            engagement = System.Text.RegularExpressions.Regex.Replace(engagement, @"\s+", "");

            if (UpsightAdManager.Instance != null)
                UpsightAdManager.Instance.RecordCustomEvent(engagement);
            SocialManager.Instance.AchievementSetActualStep("First Trial", 1);

            // The loading canvas receives the track chosen above.
            CanvasManager.Instance.CreateLoadingCanvas(TuningManager.currentTrack);
        }
    }
    /// <summary>
    /// Resets the header currency display if a header exists, restores the menu mode saved before
    /// this screen, then swaps this canvas for the main menu and turns the 3D menu back on.
    /// </summary>
    public void BackToMenu()
    {
        if (CanvasManager.Instance.headerCanvas)
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);

        MainMenuCanvas.menuMode = MainMenuCanvas.lastMenuMode;
        CanvasManager.Instance.DestroyEventCanvas();
        CanvasManager.Instance.CreateMainMenuCanvas();
        CanvasManager.Instance.EnableMenu3d(true);
    }

    /// <summary>
    /// Checked in order. An active track with tickets opens the booster popup. Zero tickets opens
    /// the shop offer whether or not the track is active. An inactive track with tickets offers the
    /// discounted purchase. A negative ticket count with an active track, or tickets with no event
    /// at Start (no track), opens nothing.
    /// </summary>
    public void StartEvent()
    {
        if (trackInfo != null && trackInfo.IsActive && Profile.Instance.monsterTickets > 0)
            CanvasManager.Instance.CreateEventBoosterPopupCanvas();
        else if (Profile.Instance.monsterTickets == 0)
            CanvasManager.Instance.CreatePopupCanvas("Popup::Title_12", "Popup::Message_12", "Button::GoToShop", delegate ()
            {
                CanvasManager.Instance.ShowShop(3, 5);
            }, CanvasManager.Instance.DestroyPopupCanvas);
        else if(trackInfo != null && !trackInfo.IsActive)
            CanvasManager.Instance.CreatePopupCanvas(new PopupCanvasDesc
                                                     {
                                                         title = "Popup::Title_13",
                                                         description = "Popup::Message_13",
                                                         positiveButtonText = "Button::Buy",
                                                         prize = currEvent.TrackDiscountPrize,
                                                         currencyIcon = eCurrency.Soft,
                                                         positiveEvent = OnPurchaseWithDoscountSC,
                                                         negativeEvent = delegate ()
                                                               {
                                                                   CanvasManager.Instance.DestroyPopupCanvas();
                                                               }
                                                     }, currEvent.TrackDiscountPrize.ToString("N0"));
    }
    /// <summary>
    /// Charges the event's discount price in soft currency; the track is activated and the profile
    /// saved only when SpendSc returns true.
    /// </summary>
    private void OnPurchaseWithDoscountSC()
    {
        if (trackInfo != null)
            if (Profile.Instance.SpendSc(SponsoredEventManager.Instance.CurrentEvent.TrackDiscountPrize, true))
            {
                trackInfo.Activate();
                SetupManager.Instance.SaveProfile();
            }
    }

    private void OnPurchaseMonsterTicket()
    {
    }
}
