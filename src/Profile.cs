/*
 * Keeps the player's persistent profile in one scene-surviving MonoBehaviour. It holds currencies,
 * settings, tutorial flags, subscription dates, objectives and timers. Load reads each value from
 * ProtectedPlayerPrefs under fixed string keys, and Save writes them back under the same keys, so
 * a new value needs a matching key and default in both. Currency changes go through Add and Spend
 * methods that reject negative amounts, and only some of them save immediately. Once the
 * configuration is initialised, Update advances the shared energy charger and rolls the daily
 * missions over every six hours of server time.
 */
using UnityEngine;
using System;
using System.Linq;
using Protection;


/// <summary>
/// Singleton reached through Instance. Awake keeps the first copy alive across scene loads and
/// removes the component from any later copy.
/// </summary>
public class Profile : MonoBehaviour
{
    public const float DRIVERS_SCORE_RATE = 0.75f;
    public const float ROOKIES_SCORE_RATE = 0.4f;

    /// <summary>
    /// Backing field for Instance. Awake sets it for the first copy, and the Instance getter fills
    /// it lazily if it is accessed before Awake runs.
    /// </summary>
    private static Profile instance;
    [Header("Required prefabs")]
    [SerializeField]
    private TuningManager tunningManager;
    [SerializeField]
    private Objectives objectives;

    //quickmenu
    public bool swipeControl;

    //new shop gifts
    public DailyMisssionsReward dailyMisssionsReward;
    public int dailyMisssionsRewardCount;

    //ingame helper
    private bool ingameHelper;

    public delegate void OnValueChange(bool value);
    //general
    public int racingCamera;
    public int pickupItemTutorial;
    public bool nearmissTutorial;
    public bool collidingTutorial;
    public bool draftingTutorial;
    public bool noAds;
    public int sessionRaceCounter;
    public bool isRate;
    public bool dontAskRate;
    public int dailyShopGiftCount;
    public int raceCounter;
    [HideInInspector]
    public int currentDailyRewardDay;
    public DateTime lastDailyReward;

    public DateTime HCsubscriptionStart;
    public DateTime SCsubscriptionStart;
    public DateTime NewSubscriptionItemStart;
    public DateTime FirlstStart;
    public DateTime GiftDate;

    public DateTime LastEnergyTime;
    public DateTime HCsubscriptionLastRewardDay;
    [HideInInspector]
    public int welcomaGiftDays;

    public DateTime trailerTimeOfEmptying;
    public int shouldNotifyAchievement;

    [HideInInspector]
    public SurvivalStats survivalBest = new SurvivalStats();

    [Header("Selected car section")]
    public GameObject selectedCar;
    public PlayerCarTuning selectedPlayerCarTuning;

    //daily mission
    [HideInInspector]
    public long dailyMissionstartTime;
    public DateTime dailyCounter;
    [HideInInspector]
    public bool dailyMissionClaimed;

    //new shop
    public int selectedDriver;

    public ProtectedInt monsterTickets;
    public ProtectedInt chips;
    /// <summary>
    /// Server-time ticks of the last free-chips claim. It stays zero until the first claim, so
    /// IsFreeChipsAvailable returns true as soon as server time is synced.
    /// </summary>
    long freeChipsTime;

    [Header("Player settings")]
    public float music_volume = 1f;
    public float effect_volume = 1f;
    public float comboMultiplier = 1f;

    /// <summary>
    /// Starts at 0 in the field initializer, but Load replaces it with the stored value or 10 when
    /// no value is stored.
    /// </summary>
    public ProtectedInt Fragment = 0;

    /// <summary>
    /// Sixteen tutorial flags, stored by Save as a sixteen-character string of '1' and '0'. Load
    /// reads that string back by index.
    /// </summary>
    bool[] _tutorials = new bool[16];
    public bool[] tutorials
    {
        get
        {
            return _tutorials;
        }
    }

    [HideInInspector]
    public bool hcSubscriptionActive;
    [HideInInspector]
    public bool scSubscriptionActive;
    [HideInInspector]
    public bool newSubscriptionItemActive;

    [HideInInspector]
    public string diffuseTexture;

    public bool localNotificationCrate = true;
    public bool localNotificationSunoco = true;
    public bool localNotificationActivities = true;
    public bool localNotificationEvent = true;

    [HideInInspector]
    public string notRewardedEvents;

    //card holders
    public Sprite commonCardSprite;
    public Sprite uncommonCardSprite;
    public Sprite rareCardSprite;
    public Sprite epicCardSprite;
    public Sprite favoriteCardSprite;

    public delegate void OnValueChanged(int from, int to);

    public OnValueChange OnIngameHelperChange;
    public OnValueChanged OnHCValueChanged;
    public OnValueChanged OnSCValueChanged;

    public int racesBettwenPopups = -1;

    //Current Values
    [Header("Game varibles")]
    public DailyRewardData dailyReward = new DailyRewardData();
    public int adPopupCountPerSession = 0;
    string lastMissionTypes;
    public byte firstCrateOpened;
    [Header("Player varibles")]
    public string playerAlias = "Player";
    public string facebookID = string.Empty;
    /// <summary>
    /// Soft-currency balance, exposed read-only as CurrentSc and stored under the key "totalcoins".
    /// Load falls back to 3000 when that key is absent.
    /// </summary>
    [HideInInspector]
    private ProtectedInt currentCash = 0;
    private ProtectedInt currentGold = 0;
    public ProtectedInt completedMissions = 0;
    public int missionPopupCount = 0;
    public int endlessPopupCount = 0;
    public int eventPopupCount = 0;
    [HideInInspector]
    public int trailerLevel = 1;
    /// <summary>
    /// Length of one daily-mission period in ticks (six hours). Update compares elapsed server
    /// ticks against this value.
    /// </summary>
    long dailyTimeSpan = new TimeSpan (6, 0, 0).Ticks;
    public int offerPopup = 0;
    bool driverCardpackAD = true;
    bool paintCardpackAD = true;
    public bool offerPopupEnable = true;

    /// <summary>
    /// Maps completed missions to the range 0–1 by capping at 100 and dividing by 100. For example,
    /// 37 missions give 0.37 and 250 missions give 1.0.
    /// </summary>
    public float levelMultiplier
    {
        get
        {
            return Mathf.Min((int) completedMissions, 100) / 100f;
        }
    }

    /// <summary>
    /// Static, so every Profile shares it and it outlives a duplicate instance destroyed in Awake.
    /// Load sets its limit to 5 and may halve its charge time before loading its state.
    /// </summary>
    public static Charger Energy = new Charger ("Energy", 10, new TimeSpan (0, 10, 0));
    /// <summary>
    /// Falls back to a scene search when Awake has not yet stored the instance. It can return null
    /// if no Profile exists in the scene.
    /// </summary>
    public static Profile Instance {
        get {
            if (instance == null) {
                instance = UnityEngine.Object.FindObjectOfType<Profile> ();
            }
            return instance;
        }
    }
    /// <summary>
    /// Only this setter raises OnIngameHelperChange. Load writes the backing field directly, so
    /// loading a value never raises the event.
    /// </summary>
    public bool IngameHelper {
        get {
            return ingameHelper;
        }
        set {
            ingameHelper = value;
            if (OnIngameHelperChange != null) {
                OnIngameHelperChange (value);
            }
        }
    }

    public int CurrentSc {
        get {
            return ( int ) currentCash;
        }
    }
    public int CurrentGold {
        get {
            return ( int ) currentGold;
        }
    }

    /// <summary>
    /// The first instance claims the singleton and survives scene loads. Only that instance creates
    /// the TuningManager and Objectives objects that Load and Save depend on.
    /// </summary>
    void Awake () {
        Logger.Log ("Profile awake");
        if (!instance) {
            instance = this;
            DontDestroyOnLoad (instance);
        } else {
            // Removes only this component, not its GameObject. The early return keeps a duplicate
            // from instantiating a second pair of manager objects.
            DestroyImmediate (this);
            return;
        }
        Instantiate (tunningManager);
        Instantiate (objectives);
    }

    // spend fragment
    public bool SpendFragment (int amount, bool saveAfter = true) {
        // Negative amounts are rejected with a warning. If the balance would drop below zero,
        // nothing changes, an error popup is shown and false is returned. For example, spending 4
        // of 10 leaves 6 and saves when saveAfter is true.
        if (amount < 0) {
            Logger.LogWarning ("Use AddGold(int amount, bool saveAfter) to increase gold!");
            return false;
        }
        if (( int ) Fragment - amount >= 0) {
            Fragment = ( int ) Fragment - amount;
            if (saveAfter)
                Save ();
            return true;
        } else {
            CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_04", "Popup::Message_04", "Button::Ok", null, null);
            return false;
        }
    }

    /// <summary>
    /// Increases gold only for non-negative amounts; a negative amount only logs a warning. Saves
    /// the whole profile unless saveAfter is false.
    /// </summary>
    public void AddGold (int amount, bool saveAfter = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use SpendGold(int amount, bool saveAfter) to reduce gold!");
            return;
        }
        currentGold =  ( int ) currentGold + amount;
        if (saveAfter)
            Save ();
    }

    /// <summary>
    /// Offers a driver pack the player can afford, at most three times. The counter stored in
    /// PlayerPrefs is shown while it is 0, 1 or 2, and is raised only when a popup actually
    /// appears.
    /// </summary>
    public void CheckBlisterForGold () {
        int blisterToSee = PlayerPrefs.GetInt ("BlisterForGold", 0);
        if (blisterToSee <= 2) {
            int blisterID = 0;
            var priceList = TuningManager.Instance.DriversPackPrices;
            // Counts leading prices strictly below the gold balance and stops at the first price
            // that is not lower. For example, prices [100, 300, 500] with 350 gold give blisterID
            // 2.
            while (blisterID < priceList.Count && priceList[blisterID] < currentGold)
                blisterID++;
            if (blisterID > 0) {
                CanvasManager.Instance.CreatePopupCanvas (
                    "POPUP::INFO",
                    "POPUP::DRIVERBLISTER",
                    "Button::GoToShop",
                    () => {
                        // Driver packs use even item indices on shop tab 2: blisterID 2 gives
                        // index (2−1)·2 = 2. The lambda captures blisterID, so the value is fixed
                        // when the popup is created.
                        CanvasManager.Instance.ShowShop (2, (blisterID - 1) * 2);
                    },
                    CanvasManager.Instance.DestroyPopupCanvas, messageLocalize: blisterID.ToString ()
                );
                // Pre-increment stores the new count, so the fourth call finds 3 and shows
                // nothing.
                PlayerPrefs.SetInt ("BlisterForGold", ++blisterToSee);
            }
        }
    }

    /// <summary>
    /// Same rules as AddGold, applied to the soft-currency balance.
    /// </summary>
    public void AddSc (int amount, bool saveAfter = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use SpendSc(int amount, bool saveAfter) to reduce gold!");
            return;
        }
        currentCash =  ( int ) currentCash + amount;
        if (saveAfter)
            Save ();
    }

    /// <summary>
    /// Mirrors CheckBlisterForGold, but compares the soft-currency balance against paint pack
    /// prices and uses its own PlayerPrefs counter.
    /// </summary>
    public void CheckBlisterForSC () {
        int blisterToSee = PlayerPrefs.GetInt ("BlisterForSC", 0);
        if (blisterToSee <= 2) {
            int blisterID = 0;
            var priceList = TuningManager.Instance.PaintPackPrices;
            while (blisterID < priceList.Count && priceList[blisterID] < currentCash)
                blisterID++;
            if (blisterID > 0) {
                CanvasManager.Instance.CreatePopupCanvas (
                    "POPUP::INFO",
                    "POPUP::PAINTJOBBLISTER",
                    "Button::GoToShop",
                    () => {
                        // Paint packs use the odd index after the matching driver pack. For
                        // example, blisterID 2 gives (2−1)·2+1 = 3.
                        CanvasManager.Instance.ShowShop (2, (blisterID - 1) * 2 + 1);
                    },
                    CanvasManager.Instance.DestroyPopupCanvas, messageLocalize: blisterID.ToString ()
                );
                PlayerPrefs.SetInt ("BlisterForSC", ++blisterToSee);
            }
        }
    }

    /// <summary>
    /// Adds chips for non-negative amounts only, with an optional save as in AddGold.
    /// </summary>
    public void AddChips (int amount, bool saveAfter = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use SpendChips(int amount, bool saveAfter) to reduce gold!");
            return;
        }
        chips = ( int ) chips + amount;
        if (saveAfter)
            Save ();
    }


    /// <summary>
    /// Only checks the balance and never changes it. For example, 60 gold covers an amount of 60
    /// but not 61.
    /// </summary>
    public bool EnoughtGold (int amount) {
        return ( int ) currentGold - amount >= 0;
    }

    /// <summary>
    /// Deducts gold only when the balance covers the amount. It does not call Save, so the caller
    /// decides when to persist. When funds are short and showPopup is true, a popup explains why.
    /// </summary>
    public bool SpendGold (int amount, bool showPopup = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use AddGold(int amount, bool saveAfter) to increase gold!");
            return false;
        }

        if (( int ) currentGold - amount >= 0) {
            currentGold =  ( int ) currentGold - amount;
            return true;
        } else {
            // Outside the shop menu, the popup offers a button that opens shop tab 0. Inside the
            // shop, only a message with an OK button is shown.
            if (showPopup && MainMenuCanvas.menuMode != mainMenuState.shop) {
                CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_03", "Popup::Message_03", "Button::GoToShop",
                    () => {
                        CanvasManager.Instance.ShowShop (0);
                    },
                    CanvasManager.Instance.DestroyPopupCanvas
                );
            } else if(showPopup){
                CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_03", "POPUP::GOLDSHOP", "Button::Ok");
            }
            return false;
        }
    }

    /// <summary>
    /// Same flow as SpendGold but for soft currency; a short balance leads to shop tab 1. This
    /// method does not save either.
    /// </summary>
    public bool SpendSc (int amount, bool showPopup = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use AddGold(int amount, bool saveAfter) to increase gold!");
            return false;
        }

        if (( int ) currentCash - amount >= 0) {
            currentCash =  ( int ) currentCash - amount;
            // Marks the spending on the Objectives instance, so successful soft-currency purchases
            // can count toward objectives.
            Objectives.Instance.spendDollar = true;
            return true;
        } else {
            if (showPopup && MainMenuCanvas.menuMode != mainMenuState.shop) {
                CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_02", "Popup::Message_02", "Button::GoToShop",
                    () => {
                        CanvasManager.Instance.ShowShop (1);
                    },
                    CanvasManager.Instance.DestroyPopupCanvas
                );
            } else if(showPopup){
                CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_03", "POPUP::SCSHOP", "Button::Ok");
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike SpendGold and SpendSc, this method saves when saveAfter is true. On a short balance
    /// it always shows its popup.
    /// </summary>
    public bool SpendChips (int amount, bool saveAfter = true) {
        if (amount < 0) {
            Logger.LogWarning ("Use AddGold(int amount, bool saveAfter) to increase gold!");
            return false;
        }

        if (( int ) chips - amount >= 0) {
            chips = ( int ) chips - amount;
            if (saveAfter)
                Save ();
            return true;
        } else {
            CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_01", "Popup::Message_01", "Button::Ok");
            return false;
        }
    }

    /// <summary>
    /// Changes selectedCar only when CarClasses.Instance exists; otherwise the previous car stays
    /// selected.
    /// </summary>
    public void SetSelectedCar (int index = 0) {
        CarClasses carList = CarClasses.Instance;
        if (carList != null) {
            selectedCar = carList.carPrefabs [index];
        }
    }

    /// <summary>
    /// Restores every persisted value, using the defaults given here on first run. It needs
    /// Objectives.Instance to be set and SetupManager.ServerTime to be usable, because several date
    /// defaults use the current server time.
    /// </summary>
    public void Load () {
        survivalBest.Load ("survival best");

        music_volume            = ProtectedPlayerPrefs.GetFloat ("Music volume", 1);
        effect_volume           = ProtectedPlayerPrefs.GetFloat ("Effect volume", 1);
        // Muting follows the loaded volumes: a volume of exactly 0 mutes that channel.
        SoundManager.muteSFX (effect_volume == 0);
        SoundManager.muteMusic (music_volume == 0);
        swipeControl            = ProtectedPlayerPrefs.GetBool ("Control method", false);
        comboMultiplier         = ProtectedPlayerPrefs.GetFloat ("Combo multiplier", 1);
        Fragment                = ProtectedPlayerPrefs.GetInt ("Fragment" , 10);
        ingameHelper            = ProtectedPlayerPrefs.GetBool ("ingameHelper", true);
        localNotificationCrate  = ProtectedPlayerPrefs.GetBool ("LocalNotificationCrate", true);
        localNotificationSunoco = ProtectedPlayerPrefs.GetBool ("LocalNotificationSunoco", true);
        localNotificationActivities = ProtectedPlayerPrefs.GetBool ("LocalNotificationActivities", true);
        localNotificationEvent  = ProtectedPlayerPrefs.GetBool ("LocalNotificationEvent", true);
        noAds                   = ProtectedPlayerPrefs.GetBool ("NoAds", true);
        racingCamera            = ProtectedPlayerPrefs.GetInt ("racingCamera", 0);
        firstCrateOpened        = ( byte ) ProtectedPlayerPrefs.GetInt ("firstCrateOpened", 0);

        dailyReward.Load ();
        dailyShopGiftCount = ProtectedPlayerPrefs.GetInt ("dailyShopGiftCount", 3);
        trailerLevel            = ProtectedPlayerPrefs.GetInt ("VendingTrailerLevel", 1);
        trailerTimeOfEmptying   = new DateTime (ProtectedPlayerPrefs.GetLong ("VendingTrailerEmptying", SetupManager.ServerTime.Ticks));
        shouldNotifyAchievement = ProtectedPlayerPrefs.GetInt ("ShouldNotifyAchievement", 0);
        playerAlias             = ProtectedPlayerPrefs.GetString ("Player Alias", playerAlias);
        raceCounter             = ProtectedPlayerPrefs.GetInt ("totalRaces");
        currentCash             = ProtectedPlayerPrefs.GetInt ("totalcoins", 3000);
        currentGold             = ProtectedPlayerPrefs.GetInt ("Current Gold", 60);
        currentDailyRewardDay   = ProtectedPlayerPrefs.GetInt ("Current Daily Reward Day", 0);
        // lastDailyReward is stored under "Next Daily Reward Date". Save uses the same key, so
        // both places must change together.
        lastDailyReward         = new DateTime (ProtectedPlayerPrefs.GetLong ("Next Daily Reward Date", SetupManager.ServerTime.Ticks));
        LastEnergyTime          = new DateTime (ProtectedPlayerPrefs.GetLong ("LastEnergyTime", SetupManager.ServerTime.Ticks));
        completedMissions       = ProtectedPlayerPrefs.GetInt ("Completed Missions Count");
        facebookID              = ProtectedPlayerPrefs.GetString ("Facebook ID");

        // These three start dates default to tick 0 when absent. A start of tick 0 plus 30 or 14
        // days is long past, so the matching flags below come out false.
        HCsubscriptionStart = new DateTime (ProtectedPlayerPrefs.GetLong ("HCsubscriptionStart"));
        SCsubscriptionStart = new DateTime (ProtectedPlayerPrefs.GetLong ("SCsubscriptionStart"));
        NewSubscriptionItemStart = new DateTime (ProtectedPlayerPrefs.GetLong ("NewSubscriptionItemStart"));
        FirlstStart = new DateTime (ProtectedPlayerPrefs.GetLong ("FirlstStart", SetupManager.ServerTime.Ticks));
        HCsubscriptionLastRewardDay = new DateTime (ProtectedPlayerPrefs.GetLong ("HCsubscriptionLastRewardDay", SetupManager.ServerTime.Ticks));
        welcomaGiftDays = ProtectedPlayerPrefs.GetInt ("welcomaGiftDays", 0);
        GiftDate = new DateTime (ProtectedPlayerPrefs.GetLong ("GiftDate"));
        // The SC subscription counts as active for 30 days after its start. For example, a start
        // 29 days ago is active and a start 31 days ago is not.
        scSubscriptionActive = SetupManager.ServerTime < SCsubscriptionStart.AddDays (30);
        newSubscriptionItemActive = SetupManager.ServerTime < NewSubscriptionItemStart.AddDays (14);
        // During the 14-day item window, the energy charge step is halved; a 10-minute step
        // becomes 5 minutes. This runs before Energy.Load further down.
        if(newSubscriptionItemActive)
            Energy.SetChargeTime (new TimeSpan (Energy.ChargeTimeStep.Ticks / 2));


        // Crate and skill state is loaded only when the TuningManager object exists.
        if (TuningManager.Instance) {
            TuningManager.Instance.LoadGeneralSkills ();
            TuningManager.Instance.lowCrate.Load ();
            TuningManager.Instance.mediumCrate.Load ();
            TuningManager.Instance.heavyCrate.Load ();
        }

        monsterTickets      = ProtectedPlayerPrefs.GetInt ("MonsterTickets");
        chips               = ProtectedPlayerPrefs.GetInt ("Chips");
        freeChipsTime       = ProtectedPlayerPrefs.GetLong ("FreeChipsTime");
        selectedDriver      = ProtectedPlayerPrefs.GetInt ("selectedDriver", -1);
        // Unlike the SC flag, the HC subscription flag is read back as stored rather than computed
        // from its start date.
        hcSubscriptionActive= ProtectedPlayerPrefs.GetBool ("hcSubscriptionActive");


        // Three single-digit counters packed into one string, for example "120" for 1, 2 and 0.
        // The round trip with Save relies on each count staying a single digit.
        string popups = ProtectedPlayerPrefs.GetString ("popups", "000");
        missionPopupCount = Int32.Parse (popups [0].ToString ());
        endlessPopupCount = Int32.Parse (popups [1].ToString ());
        eventPopupCount = Int32.Parse (popups [2].ToString ());

        var missionstring1 = ProtectedPlayerPrefs.GetString ("Objectives_easy");
        var missionstring2 = ProtectedPlayerPrefs.GetString ("Objectives_medium");
        var missionstring3 = ProtectedPlayerPrefs.GetString ("Objectives_hard");

        var dailyMissionstring1 = ProtectedPlayerPrefs.GetString ("Objectives_daily1");
        var dailyMissionstring2 = ProtectedPlayerPrefs.GetString ("Objectives_daily2");
        var dailyMissionstring3 = ProtectedPlayerPrefs.GetString ("Objectives_daily3");

        // The enum is stored as its integer value and cast back here.
        dailyMisssionsReward = ( DailyMisssionsReward ) ProtectedPlayerPrefs.GetInt ("dailyMisssionsReward");
        dailyMisssionsRewardCount = ProtectedPlayerPrefs.GetInt ("dailyMisssionsRewardCount");

        Objectives.Instance.easy = new Objective (missionstring1);
        Objectives.Instance.medium = new Objective (missionstring2);
        Objectives.Instance.hard = new Objective (missionstring3);

        Objectives.Instance.dailyMission1 = new Objective (dailyMissionstring1);
        Objectives.Instance.dailyMission2 = new Objective (dailyMissionstring2);
        Objectives.Instance.dailyMission3 = new Objective (dailyMissionstring3);

        // A stored objective whose type is eObjective.MAX, for example one built from an absent
        // string, is replaced through NewObjective for its difficulty.
        if (Objectives.Instance.easy.type == eObjective.MAX)
            Objectives.Instance.NewObjective (eObjectiveDifficulty.easy);
        if (Objectives.Instance.medium.type == eObjective.MAX)
            Objectives.Instance.NewObjective (eObjectiveDifficulty.medium);
        if (Objectives.Instance.hard.type == eObjective.MAX)
            Objectives.Instance.NewObjective (eObjectiveDifficulty.hard);

        // If any of the three daily objectives is unset, the daily set is skipped as a whole and
        // the six-hour period restarts now. Otherwise the stored start time and claim flag are
        // kept.
        if (Objectives.Instance.dailyMission1.type == eObjective.MAX || Objectives.Instance.dailyMission2.type == eObjective.MAX || Objectives.Instance.dailyMission3.type == eObjective.MAX) {
            Objectives.Instance.SkipObjective (eObjectiveDifficulty.daily);
            dailyMissionstartTime = SetupManager.ServerTime.Ticks;
            dailyMissionClaimed = false;
        } else {
            dailyMissionstartTime = ProtectedPlayerPrefs.GetLong ("dailyMissionStartTime", SetupManager.ServerTime.Ticks);
            dailyMissionClaimed = ProtectedPlayerPrefs.GetBool ("dailyMissionClaim");
        }
            notRewardedEvents = ProtectedPlayerPrefs.GetString ("notRewardedEvents");

        GuiColorer.Refresh ();

        if (SocialManager.Instance)
            SocialManager.Instance.LoadAchievementState ();


        // Only the character '1' sets a flag. Positions beyond the stored string's length become
        // false, so a shorter or empty string still fills all sixteen flags.
        var tutorialstring = ProtectedPlayerPrefs.GetString ("tutorials", "");
        for (int i = 0; i < _tutorials.Length; ++i) {
            if (i < tutorialstring.Length) {
                _tutorials [i] = tutorialstring [i] == '1' ? true : false;
            } else
                tutorials [i] = false;
        }
        pickupItemTutorial = ProtectedPlayerPrefs.GetInt ("pickupItemTutorial", 0);
        nearmissTutorial = ProtectedPlayerPrefs.GetBool ("nearmissTutorial", false);
        collidingTutorial = ProtectedPlayerPrefs.GetBool ("collidingTutorial", false);
        draftingTutorial = ProtectedPlayerPrefs.GetBool ("draftingTutorial", false);

        // Cleared before parsing so repeated Load calls do not append duplicate types.
        Objectives.lastTypes.Clear ();

        lastMissionTypes = ProtectedPlayerPrefs.GetString ("lastMissionTypes", "");
        string[] lastTypes = lastMissionTypes.Split (new char[]{ ',' });
        // Splitting an empty string yields one empty entry, so this check skips parsing when
        // nothing is stored. Each entry is parsed as an integer and cast to eObjective.
        if (lastTypes.Length != 0 && lastTypes [0] != string.Empty)
            for (int i = 0; i < lastTypes.Length; i++) {
                int objEnum = int.Parse (lastTypes [i]);
                Objectives.lastTypes.Add ((eObjective)objEnum);
            }

        // The limit is set before Energy.Load restores the charger's saved state.
        Energy.ChargeLimit = 5;
        Energy.Load ();
    }

    /// <summary>
    /// Writes every value that Load reads, under the same keys. Like Load, it needs
    /// Objectives.Instance to be set.
    /// </summary>
    public void Save () {
        survivalBest.Save ("survival best");

        ProtectedPlayerPrefs.SetValue ("Music volume", music_volume);
        ProtectedPlayerPrefs.SetValue ("Effect volume", effect_volume);
        ProtectedPlayerPrefs.SetBool ("Control method", swipeControl);
        ProtectedPlayerPrefs.SetValue ("Combo multiplier", comboMultiplier);
        ProtectedPlayerPrefs.SetValue ("Fragment", Fragment);
        ProtectedPlayerPrefs.SetBool ("ingameHelper", ingameHelper);
        ProtectedPlayerPrefs.SetBool ("LocalNotificationCrate", localNotificationCrate);
        ProtectedPlayerPrefs.SetBool ("LocalNotificationSunoco", localNotificationSunoco);
        ProtectedPlayerPrefs.SetBool ("LocalNotificationActivities", localNotificationActivities);
        ProtectedPlayerPrefs.SetBool ("LocalNotificationEvent", localNotificationEvent);
        ProtectedPlayerPrefs.SetBool ("NoAds", noAds);
        ProtectedPlayerPrefs.SetInt ("racingCamera", racingCamera);
        ProtectedPlayerPrefs.SetInt ("firstCrateOpened", firstCrateOpened);

        dailyReward.Save ();
        ProtectedPlayerPrefs.SetValue ("VendingTrailerLevel", trailerLevel);
        ProtectedPlayerPrefs.SetValue ("VendingTrailerEmptying", trailerTimeOfEmptying.Ticks);
        ProtectedPlayerPrefs.SetInt ("ShouldNotifyAchievement", shouldNotifyAchievement);

        ProtectedPlayerPrefs.SetValue ("dailyShopGiftCount", dailyShopGiftCount);

        ProtectedPlayerPrefs.SetValue ("Player Alias", playerAlias);
        ProtectedPlayerPrefs.SetValue ("totalRaces", raceCounter);
        ProtectedPlayerPrefs.SetValue ("totalcoins", currentCash);
        ProtectedPlayerPrefs.SetValue ("Current Gold", currentGold);
        ProtectedPlayerPrefs.SetValue ("Current Daily Reward Day", currentDailyRewardDay);
        ProtectedPlayerPrefs.SetValue ("LastEnergyTime", LastEnergyTime.Ticks);
        ProtectedPlayerPrefs.SetValue ("Next Daily Reward Date", lastDailyReward.Ticks);
        ProtectedPlayerPrefs.SetValue ("Completed Missions Count", completedMissions);
        ProtectedPlayerPrefs.SetValue ("Facebook ID", facebookID);
        ProtectedPlayerPrefs.SetValue ("Chips", chips);
        ProtectedPlayerPrefs.SetValue ("FreeChipsTime", freeChipsTime);
        ProtectedPlayerPrefs.SetValue ("MonsterTickets", monsterTickets);
        ProtectedPlayerPrefs.SetValue ("selectedDriver", selectedDriver);

        ProtectedPlayerPrefs.SetValue ("GiftDate", GiftDate.Ticks);
        ProtectedPlayerPrefs.SetValue ("FirlstStart", FirlstStart.Ticks);
        ProtectedPlayerPrefs.SetValue ("HCsubscriptionStart", HCsubscriptionStart.Ticks);
        ProtectedPlayerPrefs.SetValue ("SCsubscriptionStart", SCsubscriptionStart.Ticks);
        ProtectedPlayerPrefs.SetValue ("NewSubscriptionItemStart", NewSubscriptionItemStart.Ticks);
        ProtectedPlayerPrefs.SetValue ("HCsubscriptionLastRewardDay", HCsubscriptionLastRewardDay.Ticks);
        ProtectedPlayerPrefs.SetValue ("hcSubscriptionActive", hcSubscriptionActive);
        ProtectedPlayerPrefs.SetValue ("welcomaGiftDays", welcomaGiftDays);

        if (TuningManager.Instance) {
            TuningManager.Instance.SaveGeneralSkills ();
            TuningManager.Instance.lowCrate.Save ();
            TuningManager.Instance.mediumCrate.Save ();
            TuningManager.Instance.heavyCrate.Save ();
        }

        // An objective whose name is empty is not written, so the previously stored string under
        // that key stays as it is.
        if (Objectives.Instance.easy.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_easy", Objectives.Instance.easy.ToString ());

        if (Objectives.Instance.medium.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_medium", Objectives.Instance.medium.ToString ());

        if (Objectives.Instance.hard.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_hard", Objectives.Instance.hard.ToString ());

        if (Objectives.Instance.dailyMission1.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_daily1", Objectives.Instance.dailyMission1.ToString ());

        if (Objectives.Instance.dailyMission2.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_daily2", Objectives.Instance.dailyMission2.ToString ());

        if (Objectives.Instance.dailyMission3.name.Length > 0)
            ProtectedPlayerPrefs.SetValue ("Objectives_daily3", Objectives.Instance.dailyMission3.ToString ());

        ProtectedPlayerPrefs.SetValue ("dailyMissionClaim", dailyMissionClaimed);
        ProtectedPlayerPrefs.SetValue ("dailyMissionStartTime", dailyMissionstartTime);

        ProtectedPlayerPrefs.SetValue ("notRewardedEvents", notRewardedEvents);

        ProtectedPlayerPrefs.SetValue ("dailyMisssionsReward", ( int ) dailyMisssionsReward);
        ProtectedPlayerPrefs.SetValue ("dailyMisssionsRewardCount", dailyMisssionsRewardCount);


        if (SocialManager.Instance) {
            SocialManager.Instance.SaveAchievementState ();
        }

        // Builds the sixteen-character '1'/'0' string that Load parses back position by position.
        string tutoresult = "";
        for (int i = 0; i < tutorials.Length; ++i) {
            tutoresult += tutorials [i] == true ? "1" : "0";
        }
        ProtectedPlayerPrefs.SetValue ("tutorials", tutoresult);
        ProtectedPlayerPrefs.SetValue ("pickupItemTutorial", pickupItemTutorial);
        ProtectedPlayerPrefs.SetValue ("nearmissTutorial", nearmissTutorial);
        ProtectedPlayerPrefs.SetValue ("collidingTutorial", collidingTutorial);
        ProtectedPlayerPrefs.SetValue ("draftingTutorial", draftingTutorial);

        // The empty string literal makes the first + a string concatenation instead of an integer
        // addition. For example, counts 1, 2 and 0 give "120", not 3.
        string popup = missionPopupCount + "" + endlessPopupCount + eventPopupCount;
        ProtectedPlayerPrefs.SetValue ("popups", popup);

        // Writes the types as comma-separated integers, such as "3,7,1", with no trailing comma.
        // When the list is empty, nothing is written and the stored value stays unchanged.
        lastMissionTypes = string.Empty;
        if (Objectives.lastTypes.Count > 0) {
            int i = 0;
            for (; i < Objectives.lastTypes.Count - 1; i++) {
                lastMissionTypes = lastMissionTypes + ((int)Objectives.lastTypes [i]) + ",";
            }
            lastMissionTypes = lastMissionTypes + ((int)Objectives.lastTypes [i]);
            ProtectedPlayerPrefs.SetValue ("lastMissionTypes", lastMissionTypes);
        }

        // Energy is saved last, after all profile keys.
        Energy.Save ();
    }

    /// <summary>
    /// Returns true only when all sixteen flags are set, pickupItemTutorial equals
    /// IngameTutorial.allcollected, and all three in-race tutorial flags are true.
    /// </summary>
    public bool IsTutorialCompleted () {
        for (int i = 0; i < tutorials.Length; ++i) {
            if (!tutorials [i]) {
                return false;
            }
        }
        if (pickupItemTutorial != IngameTutorial.allcollected)
            return false;

        return nearmissTutorial && collidingTutorial && draftingTutorial;
    }

    /// <summary>
    /// Clears every tutorial flag and counter, then persists through SetupManager rather than
    /// calling Save directly.
    /// </summary>
    public void ResetTutorial () {
        for (int i = 0; i < tutorials.Length; ++i) {
            tutorials [i] = false;
        }
        pickupItemTutorial = 0;
        nearmissTutorial = false;
        collidingTutorial = false;
        draftingTutorial = false;

        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Same as ResetTutorial, except flag 5 is left set afterwards.
    /// </summary>
    public void ResetTutorialDebug () {
        for (int i = 0; i < tutorials.Length; ++i) {
            tutorials [i] = false;
        }
            Profile.Instance.tutorials [5] = true;
        pickupItemTutorial = 0;
        nearmissTutorial = false;
        collidingTutorial = false;
        draftingTutorial = false;

        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Clears flags 0, 2, 3, 4 and 6 plus the in-race counters. Flags 1, 5 and 7–15 keep their
    /// current values.
    /// </summary>
    public void ResetIngameTutorial () {
        tutorials [0] = false;
        tutorials [2] = false;
        tutorials [3] = false;
        tutorials [4] = false;
        tutorials [6] = false;
        pickupItemTutorial = 0;
        nearmissTutorial = false;
        collidingTutorial = false;
        draftingTutorial = false;

        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Sets flags 0 and 2–6 and all in-race counters to complete. The other flags are left
    /// unchanged, so IsTutorialCompleted can still return false.
    /// </summary>
    public void CompleteIngameTutorial () {
        tutorials [0] = true;
        tutorials [2] = true;
        tutorials [3] = true;
        tutorials [4] = true;
        tutorials [5] = true;
        tutorials [6] = true;
        pickupItemTutorial = IngameTutorial.allcollected;
        nearmissTutorial = true;
        collidingTutorial = true;
        draftingTutorial = true;

        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Sets every flag and counter to the values that IsTutorialCompleted requires.
    /// </summary>
    public void CompleteTutorial () {
        for (int i = 0; i < tutorials.Length; ++i) {
            tutorials [i] = true;
        }

        pickupItemTutorial = IngameTutorial.allcollected;
        nearmissTutorial = true;
        collidingTutorial = true;
        draftingTutorial = true;

        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Returns true when server time is synced and falls on a later day number than the last claim.
    /// Days comes from whole 24-hour blocks of ticks. For example, a claim at 23:00 leaves chips
    /// available again at 01:00 the next day.
    /// </summary>
    public bool IsFreeChipsAvailable () {
        if (SetupManager.IsServerTimeSynced) {
            TimeSpan claimed = new TimeSpan (freeChipsTime);  
            TimeSpan now = new TimeSpan (SetupManager.ServerTime.Ticks);
            int daysSinceClaim = now.Days - claimed.Days;
            if (daysSinceClaim > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Records the current server time as the claim and saves, which makes IsFreeChipsAvailable
    /// false until the next day number.
    /// </summary>
    public void SpendFreeChips () {
        freeChipsTime = SetupManager.ServerTime.Ticks;
        SetupManager.Instance.SaveProfile ();
    }

    /// <summary>
    /// Does nothing until the configuration is initialised. After that it ticks the shared energy
    /// charger every frame and checks the six-hour daily-mission period.
    /// </summary>
    void Update () {
        if (SetupManager.Instance.IsConfigInitalised) {
            Energy.Update ();
            long dailyTimeSpanTemp = SetupManager.ServerTime.Ticks - Profile.Instance.dailyMissionstartTime;
            // A negative elapsed time means the stored start lies after the current server time;
            // that case also forces a rollover.
            if (dailyTimeSpanTemp >= dailyTimeSpan || dailyTimeSpanTemp < 0) {
                // Keeps the phase of the period. For example, with 14 hours elapsed, the remainder
                // is 2 hours, the new start is set 2 hours back, and the next rollover comes 4
                // hours later. Only one skip happens, however many periods have passed.
                long remainsTics = dailyTimeSpanTemp >= 0 ? dailyTimeSpanTemp % dailyTimeSpan : 0;
                Objectives.Instance.SkipObjective (eObjectiveDifficulty.daily);
                Profile.Instance.dailyMissionstartTime = SetupManager.ServerTime.Ticks - remainsTics;
                Profile.Instance.dailyMissionClaimed = false;
                dailyCounter = new DateTime (0);
            } else {
                // Countdown held as a DateTime built from the remaining ticks. For example, 5
                // hours elapsed gives 1 hour left.
                dailyCounter = new DateTime (dailyTimeSpan - dailyTimeSpanTemp);
            }
        }
    }
    private static PositiveEventDelegate firstPopupCallback;
    private static PositiveEventDelegate secondPopupCallback;
}
