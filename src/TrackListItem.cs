/*
 * A single entry in the track list shows a track's name, shape and length, then either a
 * coming-soon state, a purchase offer or its mission status. All items share one static selection,
 * so selecting one re-shows the deselected overlay on the previous item and hides it on the new
 * one. A purchase opens a confirmation popup and spends currency through the profile. Activate
 * then unlocks the entry in place and saves.
 */
using UnityEngine;
using UnityEngine.UI;
public class TrackListItem : MonoBehaviour
{
	/// <summary>
	/// Shared by every item; only this item's deselected overlay is hidden.
	/// </summary>
	public static TrackListItem selectedTrack;
	/// <summary>
	/// Assigned by the selection canvas; Select snaps only when it is set.
	/// </summary>
	public static ScrollToCenter autoScroller;
	public Text TrackName;
	public RaceTrack trackInfo;
	public Image ShapeImage;
	public Text lengthText;
	public bool IsActive {
		get {
			return active;
		}
	}
	[HeaderAttribute ("Enable stuff")]
	[SerializeField]
	Material grayMaterial;
	[HeaderAttribute ("Task stuff")]
	[SerializeField]
	Image MissionImage;
	[SerializeField]
	GameObject rewardObject;
	[SerializeField]
	Text rewardText;
	[SerializeField]
	GameObject claimObject;
	[SerializeField]
	Text claimText;
	[SerializeField]
	GameObject completeObject;
	[HeaderAttribute ("Lock stuff")]
	[SerializeField]
	Image LockedImage;
	[SerializeField]
	Image ComingSoon;
	[SerializeField]
	Button purchaseButton;
	[SerializeField]
	Text purchaseDescription;
	[SerializeField]
	Text purchasePrize;
	private bool active;
	Image bg;
	[SerializeField]
	GameObject deselectedObjact;
	public Text MissionText;
	[SerializeField]
	Sprite scIcon;
	[SerializeField]
	Sprite hcIcon;
	/// <summary>
	/// Reads trackInfo, so the canvas must assign it after instantiating and before this first
	/// frame.
	/// </summary>
	void Start ()
	{
		bg = GetComponent<Image> ();
		ShapeImage.sprite = trackInfo.TrackEndlessSprite;
		TrackName.text = trackInfo.NameID;
		lengthText.text = string.Format ("{0:0.00}mi", trackInfo.Length);
		active = trackInfo.IsActive;
		bg.color = active ? Color.white : Color.black;
		GetComponent<Image> ().color = active ? Color.white : Color.black;
		// Disabled tracks take precedence over locking: they show coming soon and get no purchase
		// listener.
		if (!trackInfo.IsEnabled)
		{
			TrackName.gameObject.SetActive (false);
			ShapeImage.material = grayMaterial;
			ComingSoon.gameObject.SetActive (true);
		}
		else if (!active)
		{
			Image purchsePriceIcon = purchasePrize.GetComponentInChildren<Image> ();
			SponsorEvent sponsorEvent = SponsoredEventManager.Instance.CurrentEvent;
			// A current sponsor event on this track replaces the normal price with its discount
			// price in soft currency.
			if (sponsorEvent != null && sponsorEvent.TrackName == trackInfo.PrefabName)
			{
				purchaseButton.onClick.AddListener (OnPurchaseWithDoscountSC);
				purchsePriceIcon.sprite = scIcon;
				purchaseDescription.text = string.Format (Localization.GetString ("Endless::TrackMessage01"));
				purchasePrize.text = sponsorEvent.TrackDiscountPrize.ToString ("N0");
			}
			else if (trackInfo.IsUnlockable)
			{
				purchaseButton.onClick.AddListener (OnPurchaseWithSC);
				purchsePriceIcon.sprite = scIcon;
				purchaseDescription.text = string.Format (Localization.GetString ("Endless::TrackMessage02"));
				purchasePrize.text = trackInfo.purchasePriceSC.ToString ("N0");
			}
			else
			{
				purchaseButton.onClick.AddListener (OnPurchaseWithHC);
				purchsePriceIcon.sprite = hcIcon;
				// The message receives the tasks still needed; for example, unlockTaskCount 10
				// with 3 counted tasks shows 7.
				purchaseDescription.text = string.Format (Localization.GetString ("Endless::TrackMessage03"), trackInfo.unlockTaskCount - TrackMission.TaskCounter);
				purchasePrize.text = trackInfo.purchasePriceHC.ToString ();
			}
			LockedImage.gameObject.SetActive (true);
		}
		else
		{
			SetMissionDescription ();
		}
	}
	public void SetMissionDescription ()
	{
		// All three state objects are hidden first, so only the one matching the mission state is
		// shown.
		rewardObject.SetActive (false);
		claimObject.SetActive (false);
		completeObject.SetActive (false);
		// The as cast yields null for an entry that is not a TrackMission, and that hides the
		// mission image.
		TrackMission tm = TrackMission.trackMissions[trackInfo.NameID] as TrackMission;
		if (tm != null)
		{
			switch (tm.State)
			{
				case TrackMissionState.Incomplete:
					MissionText.text = "Reach " + ((int)tm.Goal).ToString("N0") + " yards";
					rewardObject.SetActive (true);
					rewardText.text = tm.Reward.ToString ("N0");
					break;
				case TrackMissionState.Complete:
					MissionText.text = "Completed";
					claimObject.SetActive (true);
					Button claimButton = claimObject.GetComponentInChildren<Button> ();
					// Claiming plays the currency animation and claims the reward. It then redraws
					// the item as Received and flags the canvas, so leaving the canvas checks the
					// soft-currency blister.
					claimButton.onClick.AddListener (() =>
					{
						FloatingNotificationCanvas.Instance.ShowSoftcashAnim (0, claimButton.transform.position, CanvasManager.Instance.headerCanvas.ScImage.transform.position, tm.Reward / 1000);
						tm.ClaimReward ();
						SetMissionDescription ();
						
						CanvasManager.Instance.actualTrackSelectionCanvas.blisterSC = true;
					});
					claimText.text = tm.Reward.ToString ("N0");
					break;
				case TrackMissionState.Received:
					MissionText.text = "Completed";
					completeObject.SetActive (true);
					break;
			}
			MissionImage.gameObject.SetActive (true);
		}
		else
		{
			MissionImage.gameObject.SetActive (false);
		}
	}
	/// <summary>
	/// With snap, this also centers the item in the scroll view, but only when autoScroller is set.
	/// Reselecting the current item skips the overlay swap.
	/// </summary>
	public void Select (bool snap = false)
	{
		if (selectedTrack != this)
		{
			if (selectedTrack != null)
			{
				selectedTrack.deselectedObjact.SetActive (true);
			}
			selectedTrack = this;
			selectedTrack.deselectedObjact.SetActive (false);
		}
		if (autoScroller && snap)
		{
			autoScroller.SnapTo (gameObject.GetComponent<RectTransform> ());
		}
	}
	/// <summary>
	/// Any 2D trigger contact selects this item without snapping.
	/// </summary>
	void OnTriggerEnter2D (Collider2D other)
	{
		Select ();
	}
	void OnPurchaseWithHC ()
	{
		// The spend runs only when the popup is confirmed, and Activate runs only if the gold
		// spend succeeds.
		CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			if (trackInfo != null)
			{
				if (Profile.Instance.SpendGold (trackInfo.purchasePriceHC, true))
				{
					Activate ();
					UpsightAdManager.Instance.RecordCustomEvent (string.Format ("resource.gold.spent.{0}.{1}", trackInfo.NameID.ToLower (), trackInfo.purchasePriceHC));
				}
			}
		}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format ("<color=#FBCD18FF>{0} Gold</color>", trackInfo.purchasePriceHC.ToString ("N0")));
	}
	void OnPurchaseWithSC ()
	{
		CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			if (trackInfo != null)
			{
				if (Profile.Instance.SpendSc (trackInfo.purchasePriceSC, true))
				{
					Activate ();
					UpsightAdManager.Instance.RecordCustomEvent (string.Format ("resource.softcash.spent.{0}.{1}", trackInfo.NameID.ToLower (), trackInfo.purchasePriceSC));
				}
			}
		}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format ("<color=#40C640FF>{0} Cash</color>", trackInfo.purchasePriceSC.ToString ("N0")));
	}
	void OnPurchaseWithDoscountSC ()
	{
		// The discount price is read from the current event again at confirm time, not taken from
		// the value shown in Start.
		CanvasManager.Instance.CreatePopupCanvas ("Popup::Title_24", "Popup::Message_27", "Button::Yes", () =>
		{
			if (trackInfo != null)
			{
				if (Profile.Instance.SpendSc (SponsoredEventManager.Instance.CurrentEvent.TrackDiscountPrize, true))
				{
					Activate ();
					UpsightAdManager.Instance.RecordCustomEvent (string.Format ("resource.softcash.spent.{0}.{1}", trackInfo.NameID.ToLower (), SponsoredEventManager.Instance.CurrentEvent.TrackDiscountPrize));
				}
			}
		}, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Format ("<color=#40C640FF>{0} Cash</color>", SponsoredEventManager.Instance.CurrentEvent.TrackDiscountPrize.ToString ("N0")));
	}
	/// <summary>
	/// Unlocks the item without rebuilding the list, then refreshes its visuals and saves the
	/// profile.
	/// </summary>
	void Activate ()
	{
		active = true;
		bg.color = Color.white;
		trackInfo.Activate ();
		SetMissionDescription ();
		LockedImage.gameObject.SetActive (!active);
		// With a zero vector, ListenerMethod leaves the velocity alone and re-snaps the selected
		// item if the list is nearly still.
		CanvasManager.Instance.actualTrackSelectionCanvas.ListenerMethod (default (Vector2));
		SetupManager.Instance.SaveProfile ();
	}
}
