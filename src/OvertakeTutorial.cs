/*
 * Teaches overtaking. Each frame, Update takes the nearest car in each of the three lanes from
 * SpawnManager and picks a side to pass relative to the player's lane. It shows the matching left
 * or right prompt and records that car as the target for that side. A target that falls more than
 * 5 units behind the player counts as one overtake. The lesson finishes after five overtakes that
 * include at least one on each side.
 */
using UnityEngine;

public class OvertakeTutorial : TutorialScript 
{
	CarControl car;

	private bool leftOvertake = false;
	private bool rightOvertake = false;
	private int overtakes = 0;
	
	private CarPhysics leftOvertaking;
	private CarPhysics rightOvertaking;

	[SerializeField]
	Animator leftArrows;
	[SerializeField]
	Animator rightArrows;
	[SerializeField]
	Animator leftTap;
	[SerializeField]
	Animator rightTap;

	/// <summary>
	/// Set in Start to either the swipe arrows or the tap animators, from the profile's control
	/// setting. ShowControl only touches these two.
	/// </summary>
	Animator leftChosen;
	Animator rightChosen;

	string anim_name;

	bool needSound = false;

	CarPhysics [] enemies = new CarPhysics[3];

	bool changingLane = false;

	// Use this for initialization
	void Start () 
	{
		car = GameMode.Instance.carcontrol;
		
		simple_texting = true;		

		info.gameObject.SetActive (true);

		panel.gameObject.SetActive (true);

		leftChosen = Profile.Instance.swipeControl ? leftArrows : leftTap;
		rightChosen = Profile.Instance.swipeControl ? rightArrows : rightTap;
		anim_name = Profile.Instance.swipeControl ? "pit_arrows" : "tutorial_tap"; 

		if (leftArrows.gameObject.activeSelf) {
			leftArrows.gameObject.SetActive (false);
		}

		if (rightArrows.gameObject.activeSelf) {
			rightArrows.gameObject.SetActive(false);
		}

		if (leftTap.gameObject.activeSelf) {
			leftTap.gameObject.SetActive (false);
		}
		
		if (rightTap.gameObject.activeSelf) {
			rightTap.gameObject.SetActive(false);
		}

		ShowControl (0);
		
		SetInfoText (string.Empty, false, null, 0, false);
	}

	/// <summary>
	/// A negative value shows the left prompt and hides the right one, a positive value does the
	/// reverse, and zero hides both. A prompt's animation restarts only if that prompt was hidden.
	/// </summary>
	void ShowControl(int dir = 0)
	{
		if (dir < 0) {
			if (!leftChosen.gameObject.activeSelf) { 
				leftChosen.gameObject.SetActive (true);
					leftChosen.Play (anim_name);
					needSound = true;
				}
			
				if (rightChosen.gameObject.activeSelf) {
					rightChosen.gameObject.SetActive (false);
				}
		} else if (dir > 0) {
			if (!rightChosen.gameObject.activeSelf) {
				rightChosen.gameObject.SetActive (true);
					rightChosen.Play (anim_name);
					needSound = true;
				}
			
				if (leftChosen.gameObject.activeSelf) {
					leftChosen.gameObject.SetActive (false);
				}
		} else {
			if (leftChosen.gameObject.activeSelf) { 
				leftChosen.gameObject.SetActive (false);
			}
				
			if (rightChosen.gameObject.activeSelf) {
				rightChosen.gameObject.SetActive (false);
			}
		}
	}

	// Update is called once per frame
	void Update () {

		for (int i=0; i<3; i++) {
			enemies[i] = SpawnManager.Instance.GetClosestInlane(i);
		}

		// Converts currentLane to the 0 to 2 indices used by enemies.
		int currentLane = car.currentLane - 1;

		// From lane 0 the right prompt shows when the lane's car is less than 50 ahead (or at any
		// distance behind) and the middle car is more than 20 further on. Example: player 0, lane
		// car 40, middle car 65 gives 40 < 50 and 25 > 20.
		if (currentLane == 0) {
			if (enemies[0].transform.position.z - car.transform.position.z < 50f) {
				if (enemies[1].transform.position.z - enemies[0].transform.position.z > 20f) {
					ShowControl(1);
					rightOvertaking = enemies[0];
				}
			}
		}

		// Mirror of the lane 0 case with a 60 threshold, prompting a move left.
		if (currentLane == 2) {
			if (enemies[2].transform.position.z - car.transform.position.z < 60f) {
				if (enemies[1].transform.position.z - enemies[2].transform.position.z > 20f) {
					ShowControl(-1);
					leftOvertaking = enemies[2];
				}
			}
		}

		if (currentLane == 1) {
			if (enemies[1].transform.position.z - car.transform.position.z < 60f) {

				// A negative difference means that side's car is behind the middle car. Otherwise
				// the larger gap is chosen, and a tie goes right. The middle car is the target of one
				// side only: the side last shown.
				float diffLeft = enemies[0].transform.position.z - enemies[1].transform.position.z;
				float diffRight = enemies[2].transform.position.z - enemies[1].transform.position.z;
				
				// Example: middle car 100, left 130, right 110 gives diffLeft 30 and diffRight 10,
				// so left is shown.
				if (diffLeft < 0 && diffRight < 0)
				{
					ShowControl (0); // forward
				}
				else if (diffLeft < 0)
				{
					ShowControl (1); // right
					rightOvertaking = enemies[1];
					if (leftOvertaking == enemies[1]) leftOvertaking = null;
				}
				else if (diffRight < 0)
				{
					ShowControl (-1); // left
					leftOvertaking = enemies[1];
					if (rightOvertaking == enemies[1]) rightOvertaking = null;
				}
				else if(diffLeft > diffRight)
				{
					ShowControl (-1); // left
					leftOvertaking = enemies[1];
					if (rightOvertaking == enemies[1]) rightOvertaking = null;
				}
				else
				{
					ShowControl (1); // right
					rightOvertaking = enemies[1];
					if (leftOvertaking == enemies[1]) leftOvertaking = null;
				}
			}
		}

		// The sound plays only on the frame where changingLane turns from false to true.
		bool wasOn = changingLane;
		if (ChecklaneChanegeSucces ()) {
			if(wasOn != changingLane){
				SoundManager.Play( SfxArrayEnum.TutorialPopUP );
			}
			ShowControl (0);
		}

		bool res = CheckOvertakingSucces (leftOvertaking);

		if (res) {
			leftOvertake = true;
			leftOvertaking = null;
			overtakes++;
		}

		res = CheckOvertakingSucces (rightOvertaking);

		if (res) {
			rightOvertake = true;
			rightOvertaking = null;
			overtakes++;
		}

		// Recomputed every frame from counters that only grow, so once true it stays true.
		finished = (overtakes >= 5 && leftOvertake && rightOvertake);

		if (finished) {
			Profile.Instance.tutorials [(int)IngameTutorial.eIngameTutorialSteps.eITS_Overtake] = true;
		}
	}

	/// <summary>
	/// A lane change counts when desiredLane differs from currentLane toward a side that has a
	/// target, for example desired 1 from current 2 with a left target. changingLane mirrors the
	/// result.
	/// </summary>
	bool ChecklaneChanegeSucces()
	{
		changingLane = true;

		int laneDiff = GameMode.Instance.carcontrol.desiredLane - GameMode.Instance.carcontrol.currentLane;

		if (leftOvertaking && laneDiff < 0) {
			return true;
		}

		if (rightOvertaking && laneDiff > 0) {
			return true;
		}

		changingLane = false;
		return false;
	}

	/// <summary>
	/// Succeeds when the target is more than 5 units behind the player's car and its carControl is
	/// enabled. A null target never counts. Callers null the target after a success, so each car
	/// counts once.
	/// </summary>
	bool CheckOvertakingSucces(CarPhysics e)
	{
		if (!e) {
			return false;
		}

		bool res = false;

		if (e) {
			if (e.transform.position.z - car.transform.position.z < -5f) {
				if (e.carControl.enabled) {
					res = true;
				} else {
					res = false;
				}
			}
		}
	
		return res;
	}
}
