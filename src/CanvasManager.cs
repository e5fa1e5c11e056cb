using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates and destroys every canvas of the menus and the race as children of this object, which
/// survives scene loads. Escape runs only the last handler in escapeDelegates.
/// </summary>
public class CanvasManager : MonoBehaviour
{
	public delegate void onEscape();

	public static CanvasManager Instance;

	public List<onEscape> escapeDelegates = new List<onEscape>();

	[Header("Prefabs")]
	public HeaderCanvas headerCanvasPrefab;
	public MainMenuCanvas mainMenuCanvasPrefab;
	public ShopCanvas shopCanvasPrefab;
	public OptionsCanvas optionsCanvasPrefab;
	public AlbumCanvas albumCanvasPrefab;
	public MissionCanvas missionCanvasPrefab;
	public TrackSelectionCanvas trackSelectionCanvasPrefab;
	public EventCanvas eventCanvasPrefab;
	public AchievementCanvas achievementCanvasPrefab;
	public LeaderboardCanvas leaderboardCanvasPrefab;
	public VendingTrailer vendingTrailerCanvasPrefab;
	public DebugPanel debugPanelPrefab;
	public LegalCanvas legalCanvasPrefab;
	public GameObject dailyMissionCanvasPrefab;
	public GameObject cardGameCanvasPrefab;
	public GameObject creditsCanvasPrefab;
	public PauseCanvas pauseCanvasPrefab;
	public HUDCanvas hudCanvasPrefab;
	public ResultsCanvas resultsCanvasPrefab;
	public LoadingCanvas loadingCanvasPrefab;
	public VerticalBoxOpenCanvas cratePopupCanvasPrefab;
	public PopupCanvas popupCanvasPrefab;
	public EventBoosterCanvas eventBoosterPopupPrefab;
	public GameObject eventRewardPopupPrefab;
	public GameObject dailyRewardPopupPrefab;
	public GameObject welcomeGiftCanvasPrefab;
	public IngameTutorial ingameTutorialCanvasPrefab;
	public GuiTutorialManager guiTutorialCanvasPrefab;
	public Menu3d menu3dPrefab;
	public Vendor3d vendor3dPrefab;

	[Header("Currency sprites")]
	public Sprite SC;
	public Sprite HC;

	[HideInInspector] public HeaderCanvas headerCanvas;
	[HideInInspector] public HUDCanvas HudCanvas;
	[HideInInspector] public GuiTutorialManager guiTutorialCanvas;
	[HideInInspector] public IngameTutorial IngameTutorialCanvas;
	[HideInInspector] public GameObject ActiveCanvas;
	[HideInInspector] public MainMenuCanvas actualMainMenu;
	[HideInInspector] public MissionCanvas actualmissionCanvas;
	[HideInInspector] public TrackSelectionCanvas actualTrackSelectionCanvas;
	[HideInInspector] public EventCanvas actualEvetnCanvas;
	[HideInInspector] public string configMessage;

	ShopCanvas shopCanvas;
	OptionsCanvas optionsCanvas;
	AlbumCanvas albumCanvas;
	AchievementCanvas achievementCanvas;
	LeaderboardCanvas leaderboardCanvas;
	VendingTrailer vendingTrailerCanvas;
	DebugPanel debugPanel;
	LegalCanvas legalCanvas;
	GameObject dailyMissionCanvas;
	GameObject cardGameCanvas;
	GameObject creditsCanvas;
	PauseCanvas pauseCanvas;
	ResultsCanvas resultsCanvas;
	LoadingCanvas loadingCanvas;
	VerticalBoxOpenCanvas cratePopupCanvas;
	PopupCanvas popupCanvas;
	EventBoosterCanvas eventBoosterPopup;
	GameObject eventRewardPopup;
	GameObject dailyRewardPopup;
	GameObject welcomeGiftCanvas;
	Menu3d menu3d;
	Vendor3d vendor3d;

	void Awake()
	{
		// The Main Menu scene brings a new manager on every load; the first one stays.
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && escapeDelegates.Count > 0)
		{
			escapeDelegates[escapeDelegates.Count - 1]();
		}
	}

	/// <summary>
	/// The Main Menu gets the header, the main menu, the 3D menu and the GUI tutorial; any other
	/// scene is a race and gets the HUD, plus the in-race tutorial while its lessons are open.
	/// </summary>
	public void Init(string sceneName, bool fresh = false)
	{
		Destroyer();
		DestroyLoadingCanvas();
		DestroyPopupCanvas();
		DestroyHUDCanvas();
		DestroyPauseCanvas();
		DestroyResultsCanvas();
		DestroyIngameTutorialCanvas();
		DestroyCratePopupCanvas();
		DestroyEventBoosterPopupCanvas();
		DestroyDebugPanel();
		DestroyHeaderCanvas();
		DestroyMenu3d();

		if (guiTutorialCanvas == null)
		{
			guiTutorialCanvas = Create(guiTutorialCanvasPrefab);
			EnableGuiTutorialCanvas(false);
		}

		if (sceneName == "Main Menu")
		{
			CreateHeaderCanvas();
			CreateMainMenuCanvas();
			menu3d = Instantiate(menu3dPrefab);
			if (fresh && !string.IsNullOrEmpty(configMessage))
			{
				CreatePopupCanvas("POPUP::INFO", configMessage, "POPUP::GOTIT");
			}
		}
		else
		{
			// The HUD comes last, so it is the active localization unit while the race runs.
			bool[] tutorials = Profile.Instance.tutorials;
			if (!(tutorials[0] && tutorials[2] && tutorials[3] && tutorials[4]))
			{
				IngameTutorialCanvas = Create(ingameTutorialCanvasPrefab);
			}
			CreateHUDCanvas();
		}
	}

	public void LocalizeTextFields(GameObject go)
	{
		Localization.SetActiveLocalizationUnit(go);
		Localization.LocalizeTextFields(go);
	}

	T Create<T>(T prefab) where T : Component
	{
		T canvas = Instantiate(prefab, transform);
		LocalizeTextFields(canvas.gameObject);
		return canvas;
	}

	GameObject Create(GameObject prefab)
	{
		GameObject canvas = Instantiate(prefab, transform);
		LocalizeTextFields(canvas);
		return canvas;
	}

	T CreatePage<T>(T prefab) where T : Component
	{
		T canvas = Create(prefab);
		ActiveCanvas = canvas.gameObject;
		return canvas;
	}

	GameObject CreatePage(GameObject prefab)
	{
		return ActiveCanvas = Create(prefab);
	}

	static void Kill(Component canvas)
	{
		if (canvas)
			Destroy(canvas.gameObject);
	}

	static void Kill(GameObject canvas)
	{
		if (canvas)
			Destroy(canvas);
	}

	/// <summary>
	/// Destroys every menu page that is open, leaving the header, the 3D menu and popups alone.
	/// </summary>
	public void Destroyer()
	{
		DestroyMainMenuCanvas();
		DestroyTrackSelectionCanvas();
		DestroyShopCanvas();
		DestroyDailyMissionCanvas();
		DestroyCardGameCanvas();
		DestroyVendingTrailerCanvas();
		DestroyMissionCanvas();
		DestroyEventCanvas();
		DestroyOptionsCanvas();
		DestroyAchievementCanvas();
		DestroyLeaderboardCanvas();
		DestroyAlbumCanvas();
		DestroyLegalCanvas();
		Kill(creditsCanvas);
		Kill(eventRewardPopup);
		Kill(dailyRewardPopup);
		Kill(welcomeGiftCanvas);
	}

	/// <summary>
	/// Opens the shop on a page (and an item of it) in place of the current menu page.
	/// </summary>
	public void ShowShop(int menu = 0, int item = 0)
	{
		MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode == mainMenuState.shop ? mainMenuState.main : MainMenuCanvas.menuMode;
		MainMenuCanvas.menuMode = mainMenuState.shop;
		Destroyer();
		CreateShopCanvas(menu, item);
		EnableMenu3d(false);
	}

	public void CreateHeaderCanvas() { headerCanvas = Create(headerCanvasPrefab); }
	public void DestroyHeaderCanvas() { Kill(headerCanvas); headerCanvas = null; }

	public void CreateMainMenuCanvas() { actualMainMenu = CreatePage(mainMenuCanvasPrefab); }
	public void DestroyMainMenuCanvas() { Kill(actualMainMenu); actualMainMenu = null; }

	public void CreateShopCanvas(int menu, int item)
	{
		shopCanvas = CreatePage(shopCanvasPrefab);
		shopCanvas.SetSubMenu(menu, item);
	}
	public void DestroyShopCanvas() { Kill(shopCanvas); shopCanvas = null; }

	public void CreateOptionsCanvas() { optionsCanvas = CreatePage(optionsCanvasPrefab); }
	public void DestroyOptionsCanvas() { Kill(optionsCanvas); optionsCanvas = null; }

	public void CreateAlbumCanvas() { albumCanvas = CreatePage(albumCanvasPrefab); }
	public void DestroyAlbumCanvas() { Kill(albumCanvas); albumCanvas = null; }

	public void CreateMissionCanvas() { actualmissionCanvas = CreatePage(missionCanvasPrefab); }
	public void DestroyMissionCanvas() { Kill(actualmissionCanvas); actualmissionCanvas = null; }

	public void CreateTrackSelectionCanvas() { actualTrackSelectionCanvas = CreatePage(trackSelectionCanvasPrefab); }
	public void DestroyTrackSelectionCanvas() { Kill(actualTrackSelectionCanvas); actualTrackSelectionCanvas = null; }

	public void CreateEventCanvas() { actualEvetnCanvas = CreatePage(eventCanvasPrefab); }
	public void DestroyEventCanvas() { Kill(actualEvetnCanvas); actualEvetnCanvas = null; }

	public void CreateAchievementCanvas() { achievementCanvas = CreatePage(achievementCanvasPrefab); }
	public void DestroyAchievementCanvas() { Kill(achievementCanvas); achievementCanvas = null; }

	public void CreateLeaderboardCanvas() { leaderboardCanvas = CreatePage(leaderboardCanvasPrefab); }
	public void DestroyLeaderboardCanvas() { Kill(leaderboardCanvas); leaderboardCanvas = null; }

	public void CreateVendingTrailerCanvas() { vendingTrailerCanvas = CreatePage(vendingTrailerCanvasPrefab); }
	public void DestroyVendingTrailerCanvas() { Kill(vendingTrailerCanvas); vendingTrailerCanvas = null; }

	public void CreateDailyMissionCanvas() { dailyMissionCanvas = CreatePage(dailyMissionCanvasPrefab); }
	public void DestroyDailyMissionCanvas() { Kill(dailyMissionCanvas); dailyMissionCanvas = null; }

	public void CreateCardGameCanvas() { cardGameCanvas = CreatePage(cardGameCanvasPrefab); }
	public void DestroyCardGameCanvas() { Kill(cardGameCanvas); cardGameCanvas = null; }

	public void CreateLegalCanvas() { legalCanvas = CreatePage(legalCanvasPrefab); }
	public void DestroyLegalCanvas() { Kill(legalCanvas); legalCanvas = null; }

	// The credits page scrolls and goes back with the legal page's script, so it is closed as that page.
	public void CreateCreditsCanvas() { creditsCanvas = CreatePage(creditsCanvasPrefab); legalCanvas = creditsCanvas.GetComponent<LegalCanvas>(); }

	public void CreateDebugPanel() { debugPanel = Create(debugPanelPrefab); }
	public void DestroyDebugPanel() { Kill(debugPanel); debugPanel = null; }

	public void CreatePauseCanvas() { pauseCanvas = CreatePage(pauseCanvasPrefab); }
	public void DestroyPauseCanvas() { Kill(pauseCanvas); pauseCanvas = null; }

	public void CreateHUDCanvas() { HudCanvas = CreatePage(hudCanvasPrefab); }
	public void DestroyHUDCanvas() { Kill(HudCanvas); HudCanvas = null; }

	public ResultsCanvas CreateResultsCanvas() { return resultsCanvas = CreatePage(resultsCanvasPrefab); }
	public void DestroyResultsCanvas() { Kill(resultsCanvas); resultsCanvas = null; }

	public void DestroyIngameTutorialCanvas() { Kill(IngameTutorialCanvas); IngameTutorialCanvas = null; }

	/// <summary>
	/// The loading canvas moves the scene on; as a child of this object it outlives the old scene.
	/// The lessons end with the race they are left in, while it is still there.
	/// </summary>
	public void CreateLoadingCanvas(RaceTrack track)
	{
		DestroyIngameTutorialCanvas();
		loadingCanvas = CreatePage(loadingCanvasPrefab);
		loadingCanvas.Init(track, transform);
	}
	void DestroyLoadingCanvas() { Kill(loadingCanvas); loadingCanvas = null; }

	/// <summary>
	/// One reveal at a time, as with the popups: a new one replaces the one shown.
	/// </summary>
	public void CreateCratePopupCanvas(Lootinfo[] loots, eCrateType type)
	{
		DestroyCratePopupCanvas();
		cratePopupCanvas = Create(cratePopupCanvasPrefab);
		cratePopupCanvas.Init(loots, type);
	}
	public void DestroyCratePopupCanvas() { Kill(cratePopupCanvas); cratePopupCanvas = null; }

	public void CreateEventBoosterPopupCanvas()
	{
		eventBoosterPopup = Create(eventBoosterPopupPrefab);
		eventBoosterPopup.Init();
	}
	public void DestroyEventBoosterPopupCanvas() { Kill(eventBoosterPopup); eventBoosterPopup = null; }

	public void CreateEventRewardPopupCanvas(SponsorEvent sponsorEvent, int rank)
	{
		eventRewardPopup = Create(eventRewardPopupPrefab);
		eventRewardPopup.GetComponent<EventRewardPopup>().Init(sponsorEvent, rank);
	}

	public void CreateDailyRewardPopupCanvas(bool show)
	{
		dailyRewardPopup = Create(dailyRewardPopupPrefab);
		dailyRewardPopup.GetComponent<DailyRewardPopup>().Init(show);
	}

	public void CreateWelcomeGiftCanvas(bool show)
	{
		welcomeGiftCanvas = Create(welcomeGiftCanvasPrefab);
		welcomeGiftCanvas.GetComponent<WelcomeGift>().Init(show);
	}

	/// <summary>
	/// One popup at a time. The positive button closes the popup before its callback runs, so a
	/// popup the callback opens stays; with no negative callback there is no negative button.
	/// </summary>
	public void CreatePopupCanvas(string title, string message, string button, PositiveEventDelegate positiveEvent = null, NegativeEventDelegate negativeEvent = null, bool answerPopup = false, bool localize = true, string prize = "", bool showSkillButton = false, string messageLocalize = null)
	{
		DestroyPopupCanvas();
		PopupCanvas popup = popupCanvas = Create(popupCanvasPrefab);
		popup.title.text = PopupText(title, localize);
		string description = PopupText(message, localize);
		popup.descrription.text = messageLocalize != null ? string.Format(description, messageLocalize) : description;
		popup.positiveButtonText.text = PopupText(button, localize);
		popup.prize.text = prize;
		popup.prize.gameObject.SetActive(!string.IsNullOrEmpty(prize));
		popup.answerPoup = answerPopup;
		popup.NegativeButton.SetActive(negativeEvent != null);
		popup.negativeEvent = negativeEvent;
		popup.positiveEvent = () =>
		{
			if (popupCanvas == popup)
				DestroyPopupCanvas();
			if (positiveEvent != null)
				positiveEvent();
		};
	}

	public void CreatePopupCanvas(PopupCanvasDesc desc, string prize)
	{
		CreatePopupCanvas(desc.title, desc.description, desc.positiveButtonText, desc.positiveEvent, desc.negativeEvent, false, desc.localize, prize);
		popupCanvas.currenncy.gameObject.SetActive(desc.currencyIcon != eCurrency.None);
		if (desc.currencyIcon == eCurrency.Soft)
			popupCanvas.currenncy.sprite = SC;
	}

	public void CreatePopupCanvas(PopupCanvasDesc desc, int prize)
	{
		CreatePopupCanvas(desc, prize.ToString("N0"));
	}

	public void DestroyPopupCanvas()
	{
		Kill(popupCanvas);
		popupCanvas = null;
	}

	static string PopupText(string key, bool localize)
	{
		string text = localize ? Localization.GetString(key) : null;
		return text ?? key;
	}

	public void DestroyMenu3d() { Kill(menu3d); menu3d = null; }

	public bool Menu3dState()
	{
		return menu3d != null && menu3d.gameObject.activeSelf;
	}

	public void EnableMenu3d(bool value)
	{
		if (menu3d)
			menu3d.gameObject.SetActive(value);
	}

	/// <summary>
	/// The trailer is made on first use, so its Awake has run before the caller reaches Instance.
	/// </summary>
	public void EnableVendor3d(bool value)
	{
		if (vendor3d)
			vendor3d.gameObject.SetActive(value);
		else if (value)
			vendor3d = Instantiate(vendor3dPrefab);
	}

	public void EnableGuiTutorialCanvas(bool value)
	{
		guiTutorialCanvas.gameObject.SetActive(value);
	}
}
