/*
 * On Start, the track selection screen may show an endless-mode info popup and an offer popup. It
 * then rebuilds the list with one TrackListItem per track, sorted by sortingID, and selects the
 * first. StartTrack launches the selected track if it is unlocked and energy remains, spending the
 * energy only after the leaderboard fetch answers. Update refreshes the mission and energy
 * countdowns and the play button sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class TrackSelectionCanvas : MonoBehaviour
{
	[SerializeField]
	Transform contentHolder;
	[SerializeField]
	TrackListItem p_trackListItemPrefab;
	[SerializeField]
	Text nextEnergyText;
	[SerializeField]
	GameObject nextEnergyObject;
	[SerializeField]
	Text counterText;
	[SerializeField]
	ScrollRect scroller;
	[SerializeField]
	GameObject rTFlag;
	[SerializeField] Image PlayButton;
	[SerializeField] Sprite enabledImage, disabledImage;
	public bool blisterSC;
	List<TrackListItem> trackList = new List<TrackListItem> ();
	/// <summary>
	/// Static, so it counts StartTrack presses across canvas instances for the popup checks in
	/// Start.
	/// </summary>
	static int playCounter = 0;
	void Start ()
	{
		Profile profile = Profile.Instance;
		// Shows on even non-zero counts, such as after the 2nd and 4th play, and at most twice per
		// profile through endlessPopupCount.
		if ((playCounter%2)==0 && profile.endlessPopupCount < 2 && playCounter != 0)
		{
			profile.endlessPopupCount++;
			SetupManager.Instance.SaveProfile ();
			CanvasManager.Instance.CreatePopupCanvas ("POPUP::INFO", "POPUP::ENDLESS", "POPUP::GOTIT");
		}
		if (profile.raceCounter%6==0 && profile.adPopupCountPerSession < 2 && profile.raceCounter != 0 && profile.offerPopup < 2 && profile.offerPopupEnable && playCounter != 0)
		{
			// Cleared here and set again in StartTrack, so this offer can reappear only after
			// another play.
			profile.offerPopupEnable = false;
			profile.offerPopup++;
			profile.adPopupCountPerSession++;
			CanvasManager.Instance.CreatePopupCanvas ("POPUP::BUYOFFER", "POPUP::OFFERDESCRIPTION", "Button::GoToShop", ()=>
				{
					CanvasManager.Instance.ShowShop ();
				}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Empty, true);
			SetupManager.Instance.SaveProfile ();
		}
		// Any existing children of contentHolder are removed before the list is rebuilt.
		trackList.Clear ();
		foreach (Transform child in contentHolder)
		{
			Destroy (child.gameObject);
		}
		SponsorEvent sponsorEvent = SponsoredEventManager.Instance.CurrentEvent;
		string sponsordTrackName = sponsorEvent != null ? sponsorEvent.TrackName : string.Empty;
		List<RaceTrack> sortedTracks = new List<RaceTrack> (TuningManager.Tracks);
		sortedTracks.Sort ((RaceTrack x, RaceTrack y) =>
		{
			return x.sortingID.CompareTo (y.sortingID);
		});
		for (int i = 0; i < sortedTracks.Count; i++)
		{
			TrackListItem newTrack = Instantiate (p_trackListItemPrefab, contentHolder);
			newTrack.trackInfo = sortedTracks[i];
			trackList.Add (newTrack);
		}
		// Set before selecting so the first item can snap. trackList[0] requires at least one
		// track.
		TrackListItem.autoScroller = GetComponentInChildren<ScrollToCenter> ();
		trackList[0].Select (true);
		if (!Profile.Instance.tutorials[9])
		{
			ShowTutorial ();
			Profile.Instance.tutorials[9] = true;
			SetupManager.Instance.SaveProfile ();
		}
		UIRenderTexture.Instance.SetFlag (rTFlag, FlagTYpes.checker, FlagPos.endless, false);
	}
	public void StartTrack ()
	{
		if (TrackListItem.selectedTrack != null)
		{
			Profile.Instance.offerPopupEnable = true;
			// Counted on every press that has a selection, even when the track does not start.
			playCounter++;
			if (TrackListItem.selectedTrack.trackInfo != null && Profile.Energy.Charge > 0 && TrackListItem.selectedTrack.IsActive)
			{
				TuningManager.currentTrack = TrackListItem.selectedTrack.trackInfo;
				string eventTag = ("engage.startRace.infinite." + TuningManager.currentTrack.NameID.ToLower ());
				// Strips whitespace from the tag; for example, a NameID of "desert loop" ends the
				// tag in "infinite.desertloop".
				eventTag = System.Text.RegularExpressions.Regex.Replace (eventTag, @"\s+", "");
				if (UpsightAdManager.Instance != null)
				{
					UpsightAdManager.Instance.RecordCustomEvent (eventTag);
				}
				GameMode.gameMode = eGameMode.eGM_Infinite;
				CanvasManager.Instance.DestroyHeaderCanvas ();
				CanvasManager.Instance.DestroyTrackSelectionCanvas ();
				CanvasManager.Instance.DestroyMenu3d ();
				SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
				// Energy is spent and loading starts only inside this callback, which runs the
				// same steps whatever success is.
				FacebookManager.Instance.GetFriendsLeaderboardPoints(delegate(bool success)
				{
					SetupManager.Instance.ShowPanel(ActivePanel.None);
					Profile.Energy.Decrease(1);
					Objectives.Instance.infinite = true;
					SetupManager.Instance.SaveProfile();
					CanvasManager.Instance.CreateLoadingCanvas(TrackListItem.selectedTrack.trackInfo);
				});
			}
			else if (Profile.Energy.Charge == 0)
			{
				// Reached only with zero energy; a locked track with energy left does nothing.
				CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_23", "Popup::Message_26", "Button::GoToShop", () =>
				{
				CanvasManager.Instance.ShowShop(3);
				}, CanvasManager.Instance.DestroyPopupCanvas);
			}
		}
	}
	public void ShowTutorial ()
	{
		CanvasManager.Instance.guiTutorialCanvas.ShowTutorial ();
	}
	/// <summary>
	/// Checking blisterSC here means a claimed mission reward triggers the soft-currency blister
	/// check on leaving.
	/// </summary>
	public void BackToMain ()
	{
		if (CanvasManager.Instance.headerCanvas)
		{
			CanvasManager.Instance.headerCanvas.SetCurrencMode (CurrencyMode.none);
		}
		MainMenuCanvas.menuMode = mainMenuState.main;
		CanvasManager.Instance.DestroyTrackSelectionCanvas ();
		CanvasManager.Instance.CreateMainMenuCanvas ();
		if (blisterSC)
		{
			Profile.Instance.CheckBlisterForSC ();
		}
	}
	/// <summary>
	/// Handles scroll-value changes. The border is one item's share of the range; 4 children give
	/// 0.25, so motion stops past -0.25 or 1.25. The selection snaps once horizontal speed is 10 or
	/// less.
	/// </summary>
	public void ListenerMethod (Vector2 value)
	{
		float border = 1f / contentHolder.childCount;
		if (value.x < 0f - border || value.x > 1f + border)
		{
			scroller.velocity = Vector3.zero;
		}
		if (Mathf.Abs (scroller.velocity.x) <= 10f)
		{
			TrackListItem.selectedTrack.Select (true);
		}
	}
	public void ShowLeaderboard ()
	{
		if (CanvasManager.Instance.headerCanvas)
		{
			CanvasManager.Instance.headerCanvas.SetCurrencMode (CurrencyMode.none);
		}
		MainMenuCanvas.lastMenuMode = mainMenuState.tracks;
		MainMenuCanvas.menuMode = mainMenuState.leaderboard;
		CanvasManager.Instance.DestroyTrackSelectionCanvas ();
		CanvasManager.Instance.CreateLeaderboardCanvas ();
		CanvasManager.Instance.EnableMenu3d (false);
	}
	void Update ()
	{
		System.TimeSpan nextMissionDue = TrackMission.GetNextMissionTime ();
		counterText.text = nextMissionDue.Hours + "h " + nextMissionDue.Minutes + "m " + nextMissionDue.Seconds + "s";

		nextEnergyObject.SetActive (Profile.Energy.Charge < Profile.Energy.ChargeLimit);
		var nextEnergy = Profile.Energy.NextChargeTime;
		nextEnergyText.text = nextEnergy.Minutes + "m " + nextEnergy.Seconds + "s";
		// Once the mission time reaches zero, every item redraws its mission each frame until the
		// next due time moves forward.
		if (nextMissionDue.TotalSeconds <= 0d)
		{
			for (int i = 0; i < trackList.Count; i++)
			{
				trackList[i].SetMissionDescription ();
			}
		}
		// The play button looks enabled only for an unlocked selection.
		if(TrackListItem.selectedTrack != null) PlayButton.sprite = TrackListItem.selectedTrack.trackInfo.IsActive? enabledImage : disabledImage;
	}
	/// <summary>
	/// Added here and removed in OnDisable, so Escape returns to the main menu only while this
	/// canvas is enabled.
	/// </summary>
	private void OnEnable ()
	{
		CanvasManager.Instance.escapeDelegates.Add (BackToMain);
	}
	void OnDisable ()
	{
		CanvasManager.Instance.escapeDelegates.Remove (BackToMain);
		UIRenderTexture.Instance.Reset ();
	}
}
