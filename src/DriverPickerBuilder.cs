/*
 * Builds the driver picker and handles changing drivers. Start instantiates one AvatarCard per
 * pilot, in TuningManager.Pilots order, and wires each card's button to PickDriver, which only
 * decides whether the Select button shows. SelectDriver commits the driver that the profile
 * already holds as selected. After the avatar tutorial (tutorials[5]) this costs changePrice soft
 * cash; during the tutorial it is free and then starts a mission on a random active track.
 * SelectedPilot is static, so the committed card outlives this component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class DriverPickerBuilder : MonoBehaviour {
	#region Inspector
	[SerializeField] GameObject tutorialArrow;
	[SerializeField] GameObject item;
	[SerializeField] Transform container;
	[SerializeField] ScrollToCenter autoScroller;
	[SerializeField] GameObject selectButton;
	[SerializeField] GameObject prizeObject;
	[SerializeField] Text priceText;
	#endregion

	#region Variables
	private static bool avatarChanged = false;
	/// <summary>
	/// Holds the committed card; AvatarCard's own static tracks the highlighted card, which may
	/// differ while the player browses.
	/// </summary>
	private static AvatarCard selectedPilot = null;
	private bool avatarTutorialComplete;
	private int changePrice = 2000;
	/// <summary>
	/// Seconds of unscaled time that must pass before scrolling can hide the tutorial arrow.
	/// </summary>
	private float timer = 1;
	private AvatarCard[] avatarCards;
	#endregion

	#region Properties
	public static AvatarCard SelectedPilot {
		get { return selectedPilot; }
		// The value must be non-null; the setter moves the actualcardMarker from the old card to
		// the new one.
		private set {
			if(selectedPilot != null)
				 selectedPilot.actualcardMarker.SetActive(false);
			selectedPilot = value;
			selectedPilot.actualcardMarker.SetActive(true);
		}
	}
	
	public static bool AvatarChanged {
		get {
			return avatarChanged;
		}
	}
	#endregion
	
	#region Internal
	void OnEnable()
	{
		// "N0" adds group separators and drops decimals, so 2000 shows as "2,000" in an English
		// culture.
		priceText.text = changePrice.ToString("N0");
		avatarChanged = false;
		avatarTutorialComplete = Profile.Instance.tutorials[5];
		if (SelectedPilot != null) {
			SelectedPilot.SelectDriver(true);
			selectButton.SetActive(!avatarTutorialComplete);
		}
		if (!avatarTutorialComplete) {
			tutorialArrow.SetActive(!avatarTutorialComplete);
			selectButton.SetActive(avatarTutorialComplete);
		}
	}

	void Start () {
		AvatarCard.selectScroller = autoScroller;

		BaseTuning driver = TuningManager.Instance.GetDriverByUID(Profile.Instance.selectedDriver);
		int id = TuningManager.Instance.GetPilotId(driver);
		
		// The cards share Pilots' order, so GetPilotId's result is used as an index into this
		// array.
		avatarCards = new AvatarCard[TuningManager.Pilots.Count];
		
		for(int i = 0; i < TuningManager.Pilots.Count; i++) {
			AvatarCard pickerItem = Instantiate(item, container).GetComponent<AvatarCard>();     
			avatarCards[i] = pickerItem;
			pickerItem.driverId = TuningManager.Pilots[i].UniqueID;
			DriverTuning driverTun = (DriverTuning)TuningManager.Pilots[i];
			PaintjobTuning currentPaint = null;

			// The paint job is the one with the driver's UniqueID; when none matches, the paint
			// image keeps whatever the prefab set.
			for (int j = 0; j < TuningManager.PaintJobs.Count; j++) 
			{
				if (driverTun.UniqueID == TuningManager.PaintJobs[j].UniqueID)
				{
					currentPaint = (PaintjobTuning)TuningManager.PaintJobs[j];
					break;
				}
			}
			pickerItem.firstName.text = driverTun.NameID;
			pickerItem.DriverImage.sprite = driverTun.DriverImage;

			if (currentPaint != null)
			{
				pickerItem.PaintjobImage.sprite = currentPaint.PaintJobImage;
			}

			pickerItem.number.sprite = driverTun.RaceNumberImage;
			// Car types without a case keep the prefab's logo.
			switch (TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Pilots[i]))
			{
				case TeamCarsType.Ford:
					pickerItem.carLogo.sprite = SetupManager.Instance.fordLogo;
					break;
				case TeamCarsType.Toyota:
					pickerItem.carLogo.sprite = SetupManager.Instance.toyotaLogo;
					break;
				case TeamCarsType.Chevrolet:
					pickerItem.carLogo.sprite = SetupManager.Instance.chevroleLogo;
					break;
			}
			// pickerItem is declared inside the loop, so each listener captures its own card.
			pickerItem.GetComponent<Button>().onClick.AddListener(() => { PickDriver(pickerItem); });
		}
		if (avatarTutorialComplete) {
			SelectedPilot = avatarCards[id];
			SelectedPilot.SelectDriver(true);
			tutorialArrow.SetActive(!avatarTutorialComplete);
			selectButton.SetActive(false);
		}
	}

	private void PickDriver(AvatarCard pickedCard) {
		// True only when the clicked card differs from the committed one.
		avatarChanged = SelectedPilot == pickedCard ? false : true;
		selectButton.SetActive(avatarChanged);
		if (!avatarTutorialComplete) {
			// During the tutorial the marker follows each click.
			for (int i = 0; i < avatarCards.Length; i++) {
				AvatarCard card= avatarCards[i];
				card.actualcardMarker.SetActive(card == pickedCard ? true : false);
			}
		}
		if (!selectButton.activeSelf) {
			tutorialArrow.SetActive(false);
		}
	}

	public void PickerScrolled() {
		if (timer <= 0) {
			tutorialArrow.SetActive(false);
		}
	}

	public void SelectDriver() {
		// Short-circuits: the tutorial pick is free, and otherwise nothing is committed unless
		// SpendSc succeeds.
		if (!avatarTutorialComplete || Profile.Instance.SpendSc(changePrice, true)) 
		{
			SetupManager.Instance.SaveProfile();
			// Reads Profile.selectedDriver, which AvatarCard.SelectDriver writes, so the card must
			// already have been selected.
			BaseTuning driver = TuningManager.Instance.GetDriverByUID(Profile.Instance.selectedDriver);
			int id = TuningManager.Instance.GetPilotId(driver);
			SelectedPilot = avatarCards[id];
			selectButton.SetActive(false);
			// Name words split on spaces and dots are lowercased and joined with underscores: "Aa.
			// Bb" gives "feature.avatar_changed.aa_bb" once the trailing underscore is removed.
			string[] split = driver.NameID.Split(new Char[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);
			string customID = "feature.avatar_changed.";
			for (int i = 0; i < split.Length; i++) {
				customID += (split[i].ToLower() + "_");
			}
			customID = customID.Remove(customID.Length - 1);
			UpsightAdManager.Instance.RecordCustomEvent(customID);
			customID = "resource.softcash.spent.avatar_change." + changePrice;
			UpsightAdManager.Instance.RecordCustomEvent(customID);
		}
		
		if (!avatarTutorialComplete) {
			CanvasManager.Instance.EnableGuiTutorialCanvas(false);
			Profile.Instance.tutorials[5] = true;
			StartMissionGameMode();
		}
	}

	public void StartMissionGameMode() {
		List<RaceTrack> tracks = new List<RaceTrack>();
		foreach(RaceTrack track in TuningManager.Tracks) {
			if(track.IsActive) {
				tracks.Add(track);
			}
		}
		// Needs at least one active track. The integer Range excludes its upper bound, so every
		// active track can be drawn.
		TuningManager.currentTrack = tracks[UnityEngine.Random.Range(0, tracks.Count)];
		string track_ID, track_ID_din;
		track_ID = $"engage.startRace.mission.{TuningManager.currentTrack.NameID.ToLower()}";
		// Strips all whitespace, so a track named "Some Track" yields
		// "engage.startRace.mission.sometrack".
		track_ID_din = Regex.Replace(track_ID, @"\s+", String.Empty);
		if (UpsightAdManager.Instance != null)
			UpsightAdManager.Instance.RecordCustomEvent(track_ID_din);
		// Mode flags and the profile save are set before the loading canvas is created for the
		// chosen track.
		MainMenuCanvas.menuMode = mainMenuState.mission;
		CanvasManager.Instance.DestroyMissionCanvas();
		CanvasManager.Instance.DestroyHeaderCanvas();
		CanvasManager.Instance.DestroyMenu3d();
		GameMode.gameMode = eGameMode.eGM_Mission;
		Objectives.Instance.mission = true;
		SetupManager.Instance.SaveProfile();
		CanvasManager.Instance.CreateLoadingCanvas(TuningManager.currentTrack);
	}

	void LateUpdate () {
		// Unscaled time, so the arrow timer also runs while the game is paused; it waits while the
		// selected card is scrolling (none is selected during the tutorial).
		if(timer > 0) {
			if (selectedPilot == null || !selectedPilot.IsSelecting()) {
				timer -= Time.unscaledDeltaTime;
			}
		}
	}
	#endregion
}
