/*
 * Walks the player through the accident lesson with a step counter that Update advances while
 * GameMode reports an accident. TurnedGreen jumps ahead once the car is in the escape lane. The
 * accidentFailed event from CarPhysics sends IngameTutorial back to idle. The last two steps run
 * only after the accident ends; they then mark the lesson done in the profile.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccidentTutorial : TutorialScript 
{
	int step = 0;
	float steptimer = 0f;

	private List<string> talkings = new List<string> ();
	float readtime = 5f;

	// Use this for initialization
	void Start () 
	{
		talkings.Add ("There is an accident in the red  lanes, don’t go here! The yellow lane will be free and safe when it turns green, stay in it!");
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
		talkings.Add (string.Empty);
	}

	public void TurnedGreen()
	{
		// Update has no branch for step 4, so the lesson waits there until this call moves it to
		// 5. A call before step 4 skips the steps in between.
		if (step < 5 && GameMode.Instance.carcontrol.currentLane - 1 == GameMode.Instance.escapeLane)
			step = 5;
	}

	void OnEnable()
	{
		CarPhysics.accidentFailed += accidentFailed;
	}

	void OnDisable()
	{
		CarPhysics.accidentFailed -= accidentFailed;
	}

	// Update is called once per frame
	void Update () 
	{
		if (GameMode.Instance.GetAccidentHeppening ()) {
			if (step == 0) {
				SetInfoText (talkings [step], true, "AccidentTutorial", 4, false);
				step++;
				steptimer = 1f;
			} else if (step == 1) {
                steptimer -= Time.unscaledDeltaTime;
                if (Input.GetMouseButtonUp(0) && steptimer < 0) {
					SetInfoText (talkings [step], false, null, 4);
					step++;
					steptimer = readtime;
				}
			} else if (step == 2) {
				SetInfoText (talkings [step], false, null, 4);
				step ++;
			} else if (step == 3) {
				SetInfoText (talkings [step], false, null, 4);
				step ++;
			} else if (step == 5) {
				SetInfoText (talkings [step], false, null, 4);
				step ++;
			} else if (step == 6) {
				SetInfoText (talkings [step], false, null, 4);
				step ++;
			}
		} else {
			// Steps 7 and 8 advance only here, once the accident is over. While it still happens,
			// step 7 matches no branch and waits.
			if (step == 7) {
				SetInfoText (talkings [step], false, null, 4);
				step ++;
			} else if (step == 8) {
				SetInfoText (string.Empty, false, null, 0);
				step ++;
				finished = true;
				Profile.Instance.tutorials [(int)IngameTutorial.eIngameTutorialSteps.eITS_Accident] = true;
			}
		}
	}

	public void accidentFailed()
	{
		IngameTutorial.Instance.SetStep (IngameTutorial.eIngameTutorialSteps.eITS_Idle);
	}
}
