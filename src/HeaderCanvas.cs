/*
 * Drives the menu's header bar. It shows the selected driver's name, number, portrait and team
 * logo, along with gold and coin counters, a performance figure, a cash-boost badge and a set of
 * extra currency widgets chosen by a flag mask. Awake clones one template widget into four
 * currency entries, and Start fills in the driver details and seeds the counters. Update then
 * polls Profile every frame and rewrites text only when a TextCounter reports a change. The shop
 * and avatar buttons switch MainMenuCanvas.menuMode. Opening the avatar panel saves the previous
 * mode, 3D menu state and currency mask, and closing it restores them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class HeaderCanvas : MonoBehaviour 
{
	/// <summary>
	/// Gate checked by ShowShop and AvatarClick: returning false cancels the click, and each method
	/// passes itself as the callback argument.
	/// </summary>
	public delegate bool OnClickPrerequisiteFn(CardGame.ExitCallback callback);

	/// <summary>
	/// Object shown or hidden opposite to the avatar panel in AvatarClick; nothing happens to it
	/// while it is null.
	/// </summary>
	public static GameObject hidedObject = null;

	[SerializeField]
	GameObject ActualCurrencyGO;
	[SerializeField]
	Sprite MTSprite;
	[SerializeField]
	Sprite EnergySprite;
	[SerializeField]
	Sprite FragmantSprite;
	[SerializeField]
	Sprite ChipsSprite;
	[SerializeField]
	GameObject header;
	[SerializeField]
	Text Coins;
	[SerializeField]
	Text Gold;
	[SerializeField]
	Animator goldGlow;
	[SerializeField]
	GameObject ShopButton;
	[SerializeField]
	GameObject Avatar;
	[SerializeField]
	GameObject Picker;
	/// <summary>
	/// 3D menu state captured when the avatar panel opens and restored by HideHeaderMenu.
	/// </summary>
	bool menu3Dstate;
	/// <summary>
	/// Currency mask saved when the avatar panel opens, because opening clears currencyMode to
	/// none; HideHeaderMenu restores it.
	/// </summary>
	CurrencyMode lastCurrencyMode;
	public Text fname;
	public Text lname;
	public Image teamImage;
	public Image number;
	public Text team;
	public GameObject ScImage;
	public Image actualPilot;
	[Header("Level stuff")]
	[SerializeField]
	Text fameLevel;

	[Header("Cash boost")]
	[SerializeField]
	GameObject boostHolder;
	[SerializeField]
	Text boostText;

	public OnClickPrerequisiteFn onClickPrerequisiteFn;

	/// <summary>
	/// Bit mask: a widget in currencies is visible only when all bits of its key are set here, so
	/// none hides every widget.
	/// </summary>
	public CurrencyMode currencyMode = CurrencyMode.none;

	/// <summary>
	/// Each counter keeps the last shown value so Update can rebuild the label only when the
	/// Profile value changes.
	/// </summary>
	TextCounter goldCounter = new TextCounter(1f);
	TextCounter coinsCounter = new TextCounter(1f);

	/// <summary>
	/// Filled once in Awake with four entries: chips, energy, fragment and monsterTicket.
	/// </summary>
	Dictionary<CurrencyMode, CurrencyText> currencies = new Dictionary<CurrencyMode, CurrencyText>();

	public GameObject AvatarSubMenuObject {get{return Avatar;}}

	private void Awake()
	{
		// Must run before SetCurrencMode; otherwise the dictionary is empty and no widget gets
		// hidden or seeded.
		SetCurrenciesObjects();						

		SetCurrencMode(CurrencyMode.none);

		// The glow animator stays off until gold changes; GlowRoutine turns it on and off again.
		if(goldGlow.isActiveAndEnabled)
			goldGlow.enabled = false;
	}
		
	private void Start()
	{
		// make sure we have at least one driver selected (just in case we're in test mode)
		if (Profile.Instance.selectedDriver == -1)
		{
			// Falls back to the first pilot's UniqueID when no driver is selected.
			Profile.Instance.selectedDriver = TuningManager.Pilots[0].UniqueID;
		}

		DriverTuning dtune = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
		TeamCarsType carsType = TuningManager.Instance.GetCarsType(dtune);
		Profile.Instance.SetSelectedCar((int)carsType);	
		// The first space-separated token goes to fname and the rest are appended to lname, each
		// with a trailing space: "A B C" gives fname "A" and lname "B C ".
		string[] name = dtune.NameID.Split(' ');
		lname.text = string.Empty;
		fname.text = string.Empty;
		for (int i = 0; i < name.Length; i++)
		{
			if (i<1)
			{
				//firstname
				fname.text = name[i];
			}			
			else
			{
				lname.text+=name[i]+ " ";
			}			
		}
		actualPilot.sprite = dtune.DriverImage;
		number.sprite = dtune.RaceNumberImage;
		Profile.Instance.diffuseTexture = "Racecars/Paint Scheme Textures/" + carsType + "_" + dtune.PaintJobName + "_Paint1";
		team.text = TuningManager.Instance.GetSelectedDriverTuning().Team;
		SetLogo();

		Profile profile = Profile.Instance;
		Gold.text = goldCounter.Set(profile.CurrentGold);
		Coins.text = coinsCounter.Set(profile.CurrentSc);

		if (goldGlow != null)
		{
			// Hash of the "Idle" state that GlowRoutine compares against; it is only computed when
			// goldGlow exists.
			CounterEffectIdle = Animator.StringToHash("Idle");
		}
	}

	/// <summary>
	/// Order matters. The chips clone is made before the Button is added to the template, so it has
	/// no Button. Later clones copy the Button component but not its runtime listener, so each one
	/// adds ShowShop itself. The template then becomes the monsterTicket entry, and its icon is
	/// swapped only after all clones are made.
	/// </summary>
	void SetCurrenciesObjects()
	{
		Transform actualCurrencyGOParent = ActualCurrencyGO.transform.parent;

		GameObject currencyCopy = Instantiate(ActualCurrencyGO,actualCurrencyGOParent);
		Text currencyCopyText = currencyCopy.GetComponentInChildren<Text>();
		// Child 0 of the widget is expected to hold the icon Image.
		currencyCopy.transform.GetChild(0).GetComponent<Image>().sprite = ChipsSprite;		
		currencies[CurrencyMode.chips] = new CurrencyText() { currencyObject = currencyCopy, currencyText = currencyCopyText, counter = new TextCounter(1f)};

		Button button = ActualCurrencyGO.AddComponent<Button>();
		button.transition = Selectable.Transition.None;
		button.onClick.AddListener(ShowShop);
		// The template's Image must be a raycast target so its Button receives clicks.
		ActualCurrencyGO.GetComponent<Image>().raycastTarget = true;
		currencyCopy = Instantiate(ActualCurrencyGO, actualCurrencyGOParent);
		currencyCopy.GetComponent<Button>().onClick.AddListener(ShowShop);
		currencyCopy.transform.GetChild(0).GetComponent<Image>().sprite = EnergySprite;
		currencyCopyText	= currencyCopy.GetComponentInChildren<Text>();
		currencies[CurrencyMode.energy] = new CurrencyText() { currencyObject = currencyCopy, currencyText = currencyCopyText, counter = new TextCounter(1f)};

		currencyCopy = Instantiate(ActualCurrencyGO, actualCurrencyGOParent);
		currencyCopy.GetComponent<Button>().onClick.AddListener(ShowShop);
		currencyCopy.transform.GetChild(0).GetComponent<Image>().sprite = FragmantSprite;
		currencyCopyText	= currencyCopy.GetComponentInChildren<Text>();
		currencies[CurrencyMode.fragment] = new CurrencyText() { currencyObject = currencyCopy, currencyText = currencyCopyText, counter = new TextCounter(1f)};

		//MT
		ActualCurrencyGO.transform.GetChild(0).GetComponent<Image>().sprite = MTSprite;
		currencies[CurrencyMode.monsterTicket] = new CurrencyText() { currencyObject = ActualCurrencyGO, currencyText = ActualCurrencyGO.GetComponentInChildren<Text>(), counter = new TextCounter(1f)};
	}

	/// <summary>
	/// Stores the mask, shows or hides each widget, and seeds the visible ones with Set. For
	/// example, energy|chips shows those two and hides fragment and monsterTicket; energy displays
	/// as "charge/limit".
	/// </summary>
	public void SetCurrencMode(CurrencyMode actualCurrency)
	{
		currencyMode = actualCurrency;		
		Profile profile =  Profile.Instance;
		foreach(var item in currencies)
		{
			// The key must be fully contained in the mask, not just overlap it.
			bool isActive =(actualCurrency & item.Key) == (item.Key);
			item.Value.currencyObject.SetActive(isActive);

			if (!isActive)
				continue;
			
			switch (item.Key) {
				case CurrencyMode.monsterTicket:
					item.Value.currencyText.text = item.Value.counter.Set((int)profile.monsterTickets);
					break;
				
				case CurrencyMode.energy:
					item.Value.currencyText.text = item.Value.counter.Set(Profile.Energy.Charge) + "/" + Profile.Energy.ChargeLimit;
					break;
				
				case CurrencyMode.fragment:
					item.Value.currencyText.text = item.Value.counter.Set((int)profile.Fragment);
					break;
				
				case CurrencyMode.chips:
					item.Value.currencyText.text = item.Value.counter.Set((int)profile.chips);
					break;
				
				default:					
					break;
			}
		}
	}


	/// <summary>
	/// Chooses the team silhouette from the selected driver's car type; any other type leaves the
	/// current sprite.
	/// </summary>
	public void SetLogo()
	{
		switch (TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning()))
		{
		case TeamCarsType.Ford:
			teamImage.sprite = SetupManager.Instance.fordLogoSilhoutte;
			break;
        case TeamCarsType.Toyota:
            teamImage.sprite = SetupManager.Instance.toyotaLogoSilhoutte;
            break;
        case TeamCarsType.Chevrolet:
			teamImage.sprite = SetupManager.Instance.chevroleLogoSilhoutte;
			break;
		}
	}

	public void ShowTutorial()
	{
		CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
	}

	int CounterEffectIdle;

	/// <summary>
	/// Hidden currencies are skipped, so their counters do not advance until they are shown again
	/// and reseeded.
	/// </summary>
	void Update()
    {   
		Profile profile = Profile.Instance;

		foreach(var item in currencies)
		{
			if ((currencyMode & item.Key) != (item.Key)) continue;
			
			switch (item.Key) {
				case CurrencyMode.monsterTicket:
					if (item.Value.counter.Update((int)profile.monsterTickets))
						item.Value.currencyText.text = item.Value.counter.Text;
					break;
				case CurrencyMode.energy:
					if (item.Value.counter.Update(Profile.Energy.Charge))
						item.Value.currencyText.text = item.Value.counter.Text + "/" + Profile.Energy.ChargeLimit;
					break;
				case CurrencyMode.fragment:
					if (item.Value.counter.Update((int)profile.Fragment))
						item.Value.currencyText.text = item.Value.counter.Text;
					break;
				case CurrencyMode.chips:
					if (item.Value.counter.Update((int)profile.chips))
						item.Value.currencyText.text = item.Value.counter.Text;
					break;
				
				default:
					break;
			}
		}
		
		if (goldCounter.Update(profile.CurrentGold))
		{
			Gold.text = goldCounter.Text;

			// An enabled animator means a glow is already running, so a new gold change does not
			// start a second coroutine.
			if (goldGlow != null && !goldGlow.enabled)
			{
				StartCoroutine(GlowRoutine());
			}
			
		}
		if (coinsCounter.Update(profile.CurrentSc))
		{
			Coins.text = coinsCounter.Text;
		}
		
		
		// last race power
		float perfo = TuningManager.CurrentPerformance;
		// Performance is shown as a whole percentage: 0.734 becomes "73".
		fameLevel.text = Mathf.RoundToInt(perfo*100f).ToString();

		//not race start oder last race statistic..
		switch (MainMenuCanvas.menuMode)
		{
		case mainMenuState.main:
		case mainMenuState.tracks:
		case mainMenuState.mission:
		case mainMenuState.eventmode:

			// The multiplier is shown as a percentage: 0.25 gives "+25%", and a rounded value of
			// zero or less hides the badge. The badge appears only in the four modes listed above.
			int cashx = Mathf.RoundToInt((Profile.Instance.levelMultiplier)*100f);
			if (cashx > 0)
			{
				if (!boostHolder.activeSelf)
				{
					boostHolder.SetActive(true);
				}
				boostText.text = "+" + cashx.ToString() + "%";
			}
			else
			{
				if (boostHolder.activeSelf)
				{
					boostHolder.SetActive(false);
				}
			}
			break;

		default:
			if (boostHolder.activeSelf)
			{
				boostHolder.SetActive(false);
			}
			break;
		}
	}

	
	public void ShowShop()
	{
		// A vetoing prerequisite gets ShowShop as its callback.
		if (onClickPrerequisiteFn != null && !onClickPrerequisiteFn(ShowShop))
		{
			return;
		}
		
		// Only open new shop if it wasn't already open
		if (CanvasManager.Instance.ActiveCanvas.GetComponent<ShopCanvas>() != null) { return; }

		// When already in shop mode, lastMenuMode falls back to main so leaving the shop does not
		// return to the shop.
		if (MainMenuCanvas.menuMode == mainMenuState.shop)
        {
            MainMenuCanvas.lastMenuMode = mainMenuState.main;
        }
        else
        {
            MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
        }

		MainMenuCanvas.menuMode = mainMenuState.shop;
        // The current canvas is destroyed before the shop canvas is created, and the 3D menu is
        // turned off.
        CanvasManager.Instance.Destroyer();
		CanvasManager.Instance.CreateShopCanvas(0, 0);
		CanvasManager.Instance.EnableMenu3d(false);

		// An open avatar panel is closed here, but menuMode stays shop because HideHeaderMenu does
		// not restore it.
		if(Avatar.activeSelf){
			// The shop keeps the 3D menu off whatever it was when the avatar menu opened.
			menu3Dstate = false;
			HideHeaderMenu();
		}
	}

	/// <summary>
	/// Closes the avatar panel through its toggle when it is open.
	/// </summary>
	public void CheckFromMainMenu()
	{
		if(Avatar.activeSelf){
			AvatarClick();
		}
	}

	public GameObject ShowHeader()
	{
		return header;
	}

	/// <summary>
	/// Restores the 3D menu state and currency mask, but not menuMode; AvatarClick restores that
	/// afterwards, and ShowShop sets its own mode. If the avatar changed, it applies the driver
	/// selection.
	/// </summary>
	private void HideHeaderMenu(){
		Avatar.SetActive(false);
		CanvasManager.Instance.escapeDelegates.Remove(AvatarClick);
        // Restores the 3D menu state and the currency mode saved when the avatar menu was opened.
        CanvasManager.Instance.EnableMenu3d(menu3Dstate);
		currencyMode = lastCurrencyMode;
		if(DriverPickerBuilder.AvatarChanged)
			DriverPickerBuilder.SelectedPilot.SelectDriver(false);
		GuiColorer.Refresh();
	}

	/// <summary>
	/// Switches to the album and destroys the canvas of the mode being left; modes not in the
	/// switch destroy nothing. Clicks are ignored while already in album mode.
	/// </summary>
	public void PerformanceClick (){
		if (MainMenuCanvas.menuMode != mainMenuState.album)
		{			
			MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
			MainMenuCanvas.menuMode = mainMenuState.album;

			switch (MainMenuCanvas.lastMenuMode) 
			{
				case mainMenuState.main:
					CanvasManager.Instance.DestroyMainMenuCanvas ();
					break;
				case mainMenuState.tracks:
					CanvasManager.Instance.DestroyTrackSelectionCanvas ();
					break;
				case mainMenuState.shop:
					CanvasManager.Instance.DestroyShopCanvas ();
					break;
				case mainMenuState.activities:
					CanvasManager.Instance.DestroyDailyMissionCanvas ();
					break;
				case mainMenuState.game:
					CanvasManager.Instance.DestroyCardGameCanvas ();
					break;
				case mainMenuState.trailer:
					CanvasManager.Instance.DestroyVendingTrailerCanvas ();
					break;
				case mainMenuState.mission:
					CanvasManager.Instance.DestroyMissionCanvas ();
					break;
				case mainMenuState.eventmode:
					CanvasManager.Instance.DestroyEventCanvas ();
					break;
				case mainMenuState.options:
					CanvasManager.Instance.DestroyOptionsCanvas ();
					break;
				case mainMenuState.goals:
					CanvasManager.Instance.DestroyAchievementCanvas ();
					break;
				case mainMenuState.leaderboard:
					CanvasManager.Instance.DestroyLeaderboardCanvas ();
					break;
			}


			CanvasManager.Instance.CreateAlbumCanvas ();
			CanvasManager.Instance.EnableMenu3d (false);
		}
	}

	/// <summary>
	/// Toggles the avatar panel. Opening it registers AvatarClick for escape handling, saves the 3D
	/// state, forces the 3D menu on, records the previous mode and hides the currencies. Closing
	/// undoes those steps.
	/// </summary>
	public void AvatarClick(){
		
		if (onClickPrerequisiteFn != null && !onClickPrerequisiteFn(AvatarClick))
		{
			return;
		}
		
		Avatar.SetActive(!Avatar.activeSelf);

		if(Avatar.activeSelf){
			CanvasManager.Instance.escapeDelegates.Add(AvatarClick);
			menu3Dstate = CanvasManager.Instance.Menu3dState();
			CanvasManager.Instance.EnableMenu3d(true);
			MainMenuCanvas.lastMenuMode = MainMenuCanvas.menuMode;
			MainMenuCanvas.menuMode = mainMenuState.avatar;
			lastCurrencyMode = currencyMode;
			currencyMode = CurrencyMode.none;
		}else{
			CanvasManager.Instance.escapeDelegates.Remove(AvatarClick);
			HideHeaderMenu();
			// Runs after HideHeaderMenu and returns to the mode saved on opening.
			MainMenuCanvas.menuMode = MainMenuCanvas.lastMenuMode;
		}

		if (hidedObject != null)
			hidedObject.SetActive(!Avatar.activeSelf);
		// The active canvas and hidedObject stay hidden while the panel is open.
		CanvasManager.Instance.ActiveCanvas.gameObject.SetActive(!Avatar.activeSelf);
		GuiColorer.Refresh();
	}

	/// <summary>
	/// Fires the reset trigger, waits until the animator leaves Idle, then waits until it returns
	/// to Idle. It then disables the animator so Update may start the glow again.
	/// </summary>
	private IEnumerator GlowRoutine()
	{
		goldGlow.enabled = true;

		goldGlow.SetTrigger("reset");
		while (goldGlow.GetCurrentAnimatorStateInfo(0).shortNameHash == CounterEffectIdle)
		{
			yield return null;
		}
		while (goldGlow.GetCurrentAnimatorStateInfo(0).shortNameHash != CounterEffectIdle)
			yield return null;

		goldGlow.enabled = false;
	}
}
