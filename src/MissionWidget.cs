/*
 * Shows one mission tier in a list and handles taps on its crate. InitMission runs on Start and
 * again after a crate is claimed. It takes the description, target, progress and completion from
 * the Objectives entry that missionIndex selects, and it sets the completed marker. GetCrate reads
 * that marker to choose between opening the buy popup and claiming the crate.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionWidget : MonoBehaviour {
	[SerializeField]
	private ProgressBar missionProgress;

	[SerializeField]
	private Button claim;

	[SerializeField]
	private GameObject complated;

	[SerializeField]
	private Text description;
	public Text Description {
		get { return description; }
	}

	[SerializeField]
	private Text progressbarText;

	[SerializeField]
	private Image toolBox;

	/// <summary>
	/// Selects the tier: 1 easy, 2 medium, 3 hard. The range limit applies only in the inspector;
	/// any other value makes InitMission change nothing.
	/// </summary>
	[Range(1, 3)]
	public int missionIndex = 1;

	public float fadeDurationTime = 1.0f;

	private void Start () {
		InitMission();
	}

	public void InitMission () {
		switch (missionIndex) {
			case 1: {
					description.text = Objectives.Instance.easy.GetDescription();

					missionProgress.MaxValue = Objectives.Instance.easy.target;
					missionProgress.CurrentValue = Objectives.Instance.easy.progress;

					// Progress is rounded up for display, so 7.2 of 20 reads 8/20.
					progressbarText.text = Mathf.CeilToInt(Objectives.Instance.easy.progress).ToString("N0") + "/" + Objectives.Instance.easy.target;

					if (Objectives.Instance.easy.completed) {
						complated.SetActive(true);
					} else {
						complated.gameObject.SetActive(false);
					}

					if (toolBox) {
						toolBox.sprite = SetupManager.Instance.lightToolbox;
					}
				}
				break;

			case 2: {
					description.text = Objectives.Instance.medium.GetDescription();

					missionProgress.MaxValue = Objectives.Instance.medium.target;
					missionProgress.CurrentValue = Objectives.Instance.medium.progress;

					progressbarText.text = Mathf.CeilToInt(Objectives.Instance.medium.progress).ToString("N0") + "/" + Objectives.Instance.medium.target.ToString("N0");

					if (Objectives.Instance.medium.completed) {
						complated.SetActive(true);
					} else {
						complated.SetActive(false);
					}

					if (toolBox) {
						toolBox.sprite = SetupManager.Instance.meduimToolbox;
					}
				}
				break;

			case 3: {
					description.text = Objectives.Instance.hard.GetDescription();

					missionProgress.MaxValue = Objectives.Instance.hard.target;
					missionProgress.CurrentValue = Objectives.Instance.hard.progress;

					progressbarText.text = Mathf.CeilToInt(Objectives.Instance.hard.progress).ToString("N0") + "/" + Objectives.Instance.hard.target.ToString("N0");

					if (Objectives.Instance.hard.completed) {
						complated.SetActive(true);
					} else {
						complated.SetActive(false);
					}

					if (toolBox) {
						// The hard crate follows the car make of the selected driver tuning; a
						// make not listed keeps the current sprite.
						switch (TuningManager.Instance.GetCarsType((DriverTuning)TuningManager.Instance.GetSelectedDriverTuning())) {
							case TeamCarsType.Ford:
								toolBox.sprite = SetupManager.Instance.fordToolbox;
								break;
							case TeamCarsType.Toyota:
								toolBox.sprite = SetupManager.Instance.toyotaToolbox;
								break;
							case TeamCarsType.Chevrolet:
								toolBox.sprite = SetupManager.Instance.chevroleToolbox;
								break;
						}
					}
				}
				break;
		}
	}

	public void GetCrate () {
		// Only InitMission sets the marker, so it mirrors Objective.completed as of the last
		// refresh.
		if (!complated.gameObject.activeSelf) {
			CanvasManager.Instance.actualmissionCanvas.ShowMissionPopup(this);
		} else {
			// Claims the crate into the zero-based slot for this tier, then refreshes so the
			// widget shows whatever the claim changed.
			CanvasManager.Instance.actualmissionCanvas.AddCrateToSlot(missionIndex - 1);
			InitMission();
		}
	}
}
