/*
 * Runs the pit lesson as a step counter that outside calls move forward and Update advances.
 * ShowPitPredictorInfo and ShowPitPredictorInfo2 open the approach steps, which Update then passes
 * on a tap or on the next frame. ShowFueling starts the service phase, which chains fuel, tires
 * and body repair, then a pit-timer message and a finish message. TutorialFailed hands control
 * back to the idle step of IngameTutorial.
 */
using UnityEngine;

public class PitTutorial : TutorialScript 
{
	float timer = 0f;
	/// <summary>
	/// Steps 0, 3 and 5 have no branch in Update. The lesson rests at them until
	/// ShowPitPredictorInfo, ShowPitPredictorInfo2 or ShowFueling moves it on.
	/// </summary>
	int step = 0;

	float fillState = 0;

	int pressesNeeded = 1;

	// Use this for initialization
	void Start () 
	{

	}

	public void ShowPitPredictorInfo()
	{
		if (step < 1) {
			SetInfoText ("The sign on the left shows that you can get in the pit soon. When you reach the GREEN ARROWS, drive in the left lane!", true, "PitEntranceTutorial", 3);
			step = 1;
			timer = 1f;
		}
	}

	public void ShowPitPredictorInfo2()
	{
		// The step < 4 guard keeps a late call from rewinding the service steps.
		if (step < 4) {
			SetInfoText (string.Empty, false, null, 0, false);
			step = 4;
		}
	}

	public void TutorialFailed()
	{
		IngameTutorial.Instance.SetStep (IngameTutorial.eIngameTutorialSteps.eITS_Idle);
	}

	/// <summary>
	/// Moves the tap-and-hold hint onto the fuel icon and records the gas value as the baseline.
	/// ShowTireRepair and ShowBodyRepair repeat this setup for their own icon and value.
	/// </summary>
	public void ShowFueling()
	{
		SetInfoText ("Fill your tank by pressing and holding the FUEL icon!", false, "RefuelTutorial", 2, true, false, string.Empty);


        GameMode.Instance.tuning.SetGasStateForTutorial();

        step = 10;
		fillState = GameMode.Instance.tuning.gasState;

		CameraManager.Instance.GetActiveCamera().GetComponent<GameCamera>().unscaledTimer = true;

		CanvasManager.Instance.HudCanvas.rightTap.gameObject.SetActive (true);
		CanvasManager.Instance.HudCanvas.rightTap.Rebind ();
		CanvasManager.Instance.HudCanvas.rightTap.Play ("tutorial_tap_and_hold");
		CanvasManager.Instance.HudCanvas.rightTap.transform.position = CanvasManager.Instance.HudCanvas.fuel.transform.position;
	}

	public void ShowTireRepair()
	{
		SetInfoText ("Change tires by pressing and holding the TIRE icon!", false, "TyreTutorial", 2, true, false, string.Empty);

        GameMode.Instance.tuning.SetTireStateForTutorial();

        step = 11;
		fillState = GameMode.Instance.tuning.tireState;
		
		CameraManager.Instance.GetActiveCamera().GetComponent<GameCamera>().unscaledTimer = true;

		CanvasManager.Instance.HudCanvas.rightTap.gameObject.SetActive (true);
		CanvasManager.Instance.HudCanvas.rightTap.Rebind ();
		CanvasManager.Instance.HudCanvas.rightTap.Play ("tutorial_tap_and_hold");
		CanvasManager.Instance.HudCanvas.rightTap.transform.position = CanvasManager.Instance.HudCanvas.tire.transform.position;
	}

	public void ShowBodyRepair()
	{
		SetInfoText ("Repair your car by pressing and holding the REPAIR icon!", false, "RepairTutorial", 2, true, false, string.Empty);

        GameMode.Instance.tuning.SetBodyStateForTutorial();

        step = 12;
		fillState = GameMode.Instance.tuning.damageState;
		
		CameraManager.Instance.GetActiveCamera().GetComponent<GameCamera>().unscaledTimer = true;

		CanvasManager.Instance.HudCanvas.rightTap.gameObject.SetActive (true);
		CanvasManager.Instance.HudCanvas.rightTap.Rebind ();
		CanvasManager.Instance.HudCanvas.rightTap.Play ("tutorial_tap_and_hold");
		CanvasManager.Instance.HudCanvas.rightTap.transform.position = CanvasManager.Instance.HudCanvas.repair.transform.position;
	}

	// Update is called once per frame
	void Update () 
	{
		// Timers use unscaled delta, so they count down while timeScale is zero.
		if (step == 1) {
			timer -= Time.unscaledDeltaTime;
            if (Input.GetMouseButtonUp(0) || Input.GetKey(KeyCode.Escape)) {
				if (timer <= 0) {
					step++;
					SetInfoText (string.Empty, false);
				}
			}
		} else if (step == 2) {
			step++;
			SetInfoText (string.Empty, false);
		} else if (step == 4) {
			step++;
			SetInfoText (string.Empty, false);
		} else if (step == 10) {
			// Time runs only on frames where the value moved since the previous frame and freezes
			// otherwise. Exact equality with 1f ends the phase: fuel leads to tires, tires to
			// body, and body to step 13.
			float t = GameMode.Instance.tuning.gasState;
			if(t != fillState){
				Time.timeScale = 1f;
			}
			else{
				Time.timeScale = 0f;
			}
			fillState = t;
			if(t == 1f){
				ShowTireRepair ();
			}
		} else if (step == 11) {
			float t = GameMode.Instance.tuning.tireState;
			if(t != fillState){
				Time.timeScale = 1f;
			}
			else{
				Time.timeScale = 0f;
			}
			fillState = t;
			if(t == 1f){
				ShowBodyRepair ();
			}
		} else if (step == 12) {
			float t = GameMode.Instance.tuning.damageState;
			if(t != fillState){
				Time.timeScale = 1f;
			}
			else{
				Time.timeScale = 0f;
			}
			fillState = t;
			if(t == 1f){
				// Service is done: the camera timer goes back to scaled time, the pit-timer note
				// shows and the tap-and-hold hint is hidden.
				step ++;
				timer = 1f;

				CameraManager.Instance.GetActiveCamera().GetComponent<GameCamera>().unscaledTimer = false;
				
				SetInfoText ("The progessbar above shows the time you have for maintenance!", true, "PitTimerTutorial", 2, true);
				
				CanvasManager.Instance.HudCanvas.rightTap.gameObject.SetActive (false);
			}
		} else if (step == 13) {
			timer -= Time.unscaledDeltaTime;
			// pressesNeeded starts at 1. A press drops it to 0, and only a release after that
			// advances the step.
			if (Input.GetMouseButtonDown(0)) {
				pressesNeeded--;
			}
			if (Input.GetMouseButtonUp(0) && pressesNeeded == 0) {
				step ++;
				timer = 2f;

				CameraManager.Instance.GetActiveCamera().GetComponent<GameCamera>().unscaledTimer = false;
				
				SetInfoText ("OK, you can continue racing!", true, "PitFinishTutorial", 4, true);
				
				Profile.Instance.tutorials [(int)IngameTutorial.eIngameTutorialSteps.eITS_Pit] = true;
				
				pressesNeeded = 1;
			}
		} else if (step == 14) {
			// Unlike step 13, a press rather than a release ends this step, and Escape also works.
			timer -= Time.unscaledDeltaTime;
			if (Input.GetMouseButtonDown(0) || Input.GetKey(KeyCode.Escape)) {
				SetInfoText (string.Empty, false);
				finished = true;
				
				Profile.Instance.tutorials [(int)IngameTutorial.eIngameTutorialSteps.eITS_Pit] = true;
			}
		}
	}

	/// <summary>
	/// The thresholds are cumulative. At step 11 both the fueling and tyre checks return true, and
	/// all three do from step 12 on, including the closing steps 13 and 14.
	/// </summary>
	public bool IsFuelingTutorial()
	{
		return (step >= 10);
	}

	public bool IsTyreChangeTutorial()
	{
		return (step >= 11);
	}

	public bool IsrepairTutorial()
	{
		return (step >= 12);
	}
}
