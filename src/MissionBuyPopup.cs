/*
 * Shows a confirmation popup for one of three mission tiers, where the player can skip the mission
 * or complete it at once for a price. Init copies tier data from a MissionWidget and the matching
 * Objectives entry into the UI and stores the tier. The button handlers later use that tier to
 * pick a price and open a yes/no dialog through CanvasManager. On confirmation they pass the
 * choice to the mission canvas and hide this popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionBuyPopup : MonoBehaviour {
	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Image crate;

	[SerializeField]
	private Text missionText;

	[SerializeField]
	private Slider progressbar;

	[SerializeField]
	private Text progressbarText;

	/// <summary>
	/// Skip prices by tier, indexed by missionLevel: 0 easy, 1 normal, 2 hard; COMPLETE_PRIZE is
	/// indexed the same way.
	/// </summary>
	private static readonly int[] SKIP_PRIZE = new int[] {200, 500, 1000};

	[SerializeField]
	private Text skipPrize;

	private static readonly int[] COMPLETE_PRIZE = new int[] {200, 500, 1000};

	[SerializeField]
	private Text completePrize;

	private int missionId = 0;

	/// <summary>
	/// Zero-based tier; it stays 0 until Init runs, so a click before Init would use the easy
	/// prices.
	/// </summary>
	private int missionLevel = 0;


	public void Init (MissionWidget missionData) {
		missionId = missionData.missionIndex;
		// missionIndex is 1..3 on the widget, so the tier is 0..2; index 2 gives tier 1, prices of
		// 500 and the title Normal mission. An index outside 1..3 makes the array reads below
		// throw.
		missionLevel = missionData.missionIndex - 1;

		completePrize.text = COMPLETE_PRIZE[missionLevel].ToString();
		skipPrize.text = SKIP_PRIZE[missionLevel].ToString();

		missionText.text = missionData.Description.text;

		switch (missionLevel) {
			case 0:
				titleText.text = "Easy mission";
				crate.sprite = SetupManager.Instance.lightToolbox;
				progressbar.value = Objectives.Instance.easy.progressState;
				// Progress is rounded up before display, so 12.4 of 50 shows as 13/50.
				progressbarText.text = Mathf.CeilToInt(Objectives.Instance.easy.progress).ToString("N0") + "/" + Objectives.Instance.easy.target.ToString("N0");
				break;

			case 1:
				titleText.text = "Normal mission";
				crate.sprite = SetupManager.Instance.meduimToolbox;
				progressbar.value = Objectives.Instance.medium.progressState;
				progressbarText.text = Mathf.CeilToInt(Objectives.Instance.medium.progress).ToString("N0") + "/" + Objectives.Instance.medium.target.ToString("N0");
				break;

			case 2:
				titleText.text = "Hard mission";
				if (crate) {
					// The hard crate art follows the car make of the selected driver tuning; a
					// make not listed keeps the current sprite.
					switch (TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning())) {
						case TeamCarsType.Ford:
							crate.sprite = SetupManager.Instance.fordToolbox;
							break;
						case TeamCarsType.Toyota:
							crate.sprite = SetupManager.Instance.toyotaToolbox;
							break;
						case TeamCarsType.Chevrolet:
							crate.sprite = SetupManager.Instance.chevroleToolbox;
							break;
					}
				}
				progressbar.value = Objectives.Instance.hard.progressState;
				progressbarText.text = Mathf.CeilToInt(Objectives.Instance.hard.progress).ToString("N0") + "/" + Objectives.Instance.hard.target.ToString("N0");
				break;

		}
	}

	private void OnEnable () {
		// Hide answers escape while the popup is enabled; OnDisable removes it with a fresh
		// delegate, which relies on delegates for the same method of the same instance comparing
		// equal.
		CanvasManager.Instance.escapeDelegates.Add(new CanvasManager.onEscape(Hide));
	}

	private void OnDisable () {
		CanvasManager.Instance.escapeDelegates.Remove(new CanvasManager.onEscape(Hide));
	}

	private void SkipMission (int prize) {
		CanvasManager.Instance.actualmissionCanvas.SkipMission(missionId - 1, prize);
		gameObject.SetActive(false);
	}

	public void SkipMissionButtonClick () {
		// The price is read once and captured by the confirm callback, so the dialog text and the
		// value passed on always match.
		int prize = SKIP_PRIZE[missionLevel];
		CanvasManager.Instance.CreatePopupCanvas(
			"Popup::Title_15",
			"Popup::Message_15",
			"Button::Yes",
			() => {
				SkipMission(prize);
			},
			CanvasManager.Instance.DestroyPopupCanvas,
			false,
			true,
			prize.ToString(),
			false);
	}

	private void BuyMission (int prize) {
		CanvasManager.Instance.actualmissionCanvas.BuyMission(missionId - 1, prize);
		gameObject.SetActive(false);
	}

	public void BuyMissionButtonClick () {
		int prize = COMPLETE_PRIZE[missionLevel];
		CanvasManager.Instance.CreatePopupCanvas(
			"Popup::Title_16",
			"Popup::Message_16",
			"Button::Yes",
			() => {
				BuyMission(prize);
			},
			CanvasManager.Instance.DestroyPopupCanvas,
			false,
			true,
			prize.ToString(),
			false);
	}

	public void Hide () {
		gameObject.SetActive(false);
	}
}
