/*
 * Defines one mission objective: a target scaled by difficulty, a side condition held in
 * circumstance, the progress so far and the text shown to the player. One constructor derives a
 * tier copy of a template by scaling its numbers with a rate and random jitter; another parses the
 * colon-separated text that ToString writes. Gameplay adds progress through the UpdateProgress
 * methods, which clamp it to the target. On the step that reaches the target they notify the UI,
 * the static missionCompleted callback, Objectives and the tutorial. GetDescription fills the
 * format string with the target or the circumstance, as the type requires.
 */
using System;
using UnityEngine;


/// <summary>
/// Daily differs from the three tiers: it uses one fixed multiplier and never sets the completed
/// flag on Objectives.
/// </summary>
public enum eObjectiveDifficulty {
	easy,
	medium,
	hard,
	daily
}

[Serializable]
public class Objective {
	public delegate void MissionCompleted ();

	/// <summary>
	/// Shared by every objective; it is invoked each time any objective reaches its target through
	/// an UpdateProgress method.
	/// </summary>
	public static MissionCompleted missionCompleted = null;

	/// <summary>
	/// Bounds of the random jitter applied to scaled targets: up to 10 percent either way.
	/// </summary>
	private const float RND_RANGE_MIN = -0.1f;
	private const float RND_RANGE_MAX = 0.1f;

	public string name = String.Empty;
	public eObjective type = eObjective.MAX;

	[HideInInspector]
	public eObjectiveDifficulty difficulty;

    public bool ingame = true;

	public float target;
	/// <summary>
	/// Side condition whose meaning depends on type: a lap number, a health fraction, or a value
	/// that the circumstance-taking UpdateProgress overloads compare against.
	/// </summary>
	public float circumstance;
	public bool noCollision;
	public bool resetOnNewGame;
	public bool inDailyMission;
	public bool onlyDailyMission;

	public ObjectiveMultiplier multipliers;

	public bool onlyInPit;

    public string format;

	public float progress;
    public float counter;

    [HideInInspector]
    public bool failed;

    public bool completed
	{
		// With target 0 and progress 0 the ratio is NaN, so this reads false.
		get { return (progress / target) >= 1 ? true : false; }
	}

	public float progressState
	{
		// Fraction done, kept at or below 1 because the update methods clamp progress to target.
		get { return (progress / target); }
	}

	public Objective () {

	}

	/// <summary>
	/// Builds a tier instance from the template other. Mathf.Lerp clamps cardRate to 0..1 and uses
	/// it to pick a point in the tier's multiplier range. Fields not set here, such as counter and
	/// inDailyMission, keep their defaults.
	/// </summary>
	public Objective (
		Objective other,
		eObjectiveDifficulty difficulty,
		float cardRate) {
		this.difficulty = difficulty;
		this.circumstance = other.circumstance;
		this.format = other.format;
		this.ingame = other.ingame;
		this.multipliers = other.multipliers;
		this.name = other.name;
		this.noCollision = other.noCollision;
		this.progress = 0;
		this.resetOnNewGame = other.resetOnNewGame;
		this.target = other.target;
		this.type = other.type;
		Vector2 rateRange;
		if (difficulty == eObjectiveDifficulty.daily) {
			// Daily has a single multiplier, so the range collapses and cardRate has no effect.
			rateRange = new Vector2(multipliers.daily, multipliers.daily);
		} else {
			rateRange = (difficulty == eObjectiveDifficulty.easy ? multipliers.easy : (difficulty == eObjectiveDifficulty.medium) ? multipliers.medium : multipliers.hard);
		}
		// Example: an easy range of (1, 2) with cardRate 0.5 gives rate 1.5.
		float rate = Mathf.Lerp(rateRange.x, rateRange.y, cardRate);

		switch (type) {
			case eObjective.overtake:
			case eObjective.nearmiss:
			case eObjective.distance:
			case eObjective.usepitlane:
			case eObjective.runoutoffuelXtimes:
			case eObjective.wearouttiresXtimes:
			case eObjective.collectXcoins:
			case eObjective.avoidXaccidents:
			case eObjective.lanechange:
			case eObjective.draftseconds: {
					// Continuing the example, a target of 100 becomes 150, and the jitter moves it
					// to between 135 and 165 before rounding to a whole number.
					float targetWithMult = target * (rate);
					target = Mathf.RoundToInt(targetWithMult + targetWithMult * UnityEngine.Random.Range(RND_RANGE_MIN, RND_RANGE_MAX));
				}
				break;

			case eObjective.repairpercent:
			case eObjective.refuelpercent:
			case eObjective.fixtirespercent: {
					float targetWithMult = (target) * (rate);
					target = Mathf.RoundToInt(targetWithMult + targetWithMult * UnityEngine.Random.Range(RND_RANGE_MIN, RND_RANGE_MAX));
					// These percentage goals only count in the pit, so the flag is set along with
					// the scaled target.
					onlyInPit = true;
				}
				break;

			case eObjective.driveXyardswithlessthenYhealth:
				float scaledTarget = (target) * (rate);
				target = Mathf.RoundToInt(scaledTarget + scaledTarget * UnityEngine.Random.Range(RND_RANGE_MIN, RND_RANGE_MAX));
				// Health threshold: rate times 0.1, clamped to 0.1..0.8, subtracted from 1. Rate 3
				// gives 0.7; rate 0.5 gives 0.05, which is raised to 0.1, so the threshold is 0.9.
				this.circumstance = 1 - Mathf.Clamp((rate * RND_RANGE_MAX), RND_RANGE_MAX, 0.8f);
				break;

			case eObjective.crashinXthlap:
			case eObjective.donttakedamageintheXthlap:
			case eObjective.runoutoffuelintheXthlap:
			case eObjective.wearouttiresinXthlap:	
				// The lap number scales with rate and is rounded, so lap 2 at rate 1.6 becomes lap
				// 3; the target stays as in the template.
				this.circumstance = Mathf.RoundToInt(this.circumstance * rate);
				break;

			case eObjective.dontrepaircarinpit:
			case eObjective.dontrefuelcarinpit:
			case eObjective.dontchangetiresinpit:
				this.circumstance = Mathf.RoundToInt(this.circumstance * rate);
				onlyInPit = true;
				break;
			
			// These keep the template target unchanged, as does any type not listed in this
			// switch.
			case eObjective.open1crate:
			case eObjective.get1dailyreward:
			case eObjective.beatrecord:
				break;

 
		}

		switch (type) {
			case eObjective.overtake:
			case eObjective.nearmiss:
			case eObjective.distance:
			case eObjective.usepitlane:
			case eObjective.avoidXaccidents:
			case eObjective.lanechange: {
					// Only hard objectives of these types may require no collisions, with even
					// odds; integer Random.Range excludes its upper bound, so it returns 0 or 1.
					if (difficulty == eObjectiveDifficulty.hard) {
						this.noCollision = UnityEngine.Random.Range(0, 2) == 1 ? true : false;
					} else {
						this.noCollision = false;
					}
				}
				break;


		}

	}


	/// <summary>
	/// Parses the 16 colon-separated fields that ToString writes, in the same order. Any other
	/// count, as from a name or format containing ':', leaves every field at its default.
	/// Enum.Parse accepts the numeric difficulty and type that ToString writes. Both sides use the
	/// current culture for numbers, so a string reads back correctly under the same culture.
	/// </summary>
	public Objective (string str) {
		string[] strArray = str.Split(':');
		if (strArray.Length == 16) {
			this.name = strArray[0];
			this.difficulty = (eObjectiveDifficulty)Enum.Parse(typeof(eObjectiveDifficulty), strArray[1]);
			this.type = (eObjective)Enum.Parse(typeof(eObjective), strArray[2]);
			this.target = float.Parse(strArray[3]);
			this.circumstance = float.Parse(strArray[4]);
			this.noCollision = bool.Parse(strArray[5]);
			this.resetOnNewGame = bool.Parse(strArray[6]);
			this.ingame = bool.Parse(strArray[7]);
			this.multipliers.easy = new Vector2(float.Parse(strArray[8]), float.Parse(strArray[9]));
			this.multipliers.medium = new Vector2(float.Parse(strArray[10]), float.Parse(strArray[11]));
			this.multipliers.hard = new Vector2(float.Parse(strArray[12]), float.Parse(strArray[13]));
			this.format = strArray[14];
			this.progress = float.Parse(strArray[15]);

			// onlyInPit is not part of the text, so it is rebuilt from the type; the daily
			// multiplier and failed are not stored either.
			switch (this.type) {
				case eObjective.repairpercent:
				case eObjective.refuelpercent:
				case eObjective.fixtirespercent:
				case eObjective.dontrepaircarinpit:
				case eObjective.dontrefuelcarinpit:
				case eObjective.dontchangetiresinpit:
					this.onlyInPit = true;
					break;
			}
		}
	}

	public override string ToString () {
		string result = String.Empty;
		result += this.name;
		result += ":" + (int)this.difficulty;
		result += ":" + (int)this.type;
		result += ":" + this.target;
		result += ":" + this.circumstance;
		result += ":" + this.noCollision;
		result += ":" + this.resetOnNewGame;
		result += ":" + this.ingame;
		result += ":" + this.multipliers.easy.x + ":" + this.multipliers.easy.y;
		result += ":" + this.multipliers.medium.x + ":" + this.multipliers.medium.y;
		result += ":" + this.multipliers.hard.x + ":" + this.multipliers.hard.y;
		result += ":" + this.format;
		result += ":" + this.progress;
		return result;
	}

	public void UpdateProgress (float delta) {
		// Completion is final. Once completed, later calls do nothing, so the completion steps
		// below run only on the call that reaches the target.
		if (completed)
			return;

		if (!failed && delta > 0 && !completed) {
			this.progress += delta;

			// With target 10, progress 8 and delta 5, progress becomes 10 rather than 13, and
			// completed turns true.
			if (this.progress > this.target) {
				this.progress = this.target;
			}
			if (completed) {
				if (FloatingNotificationCanvas.Instance) {
					FloatingNotificationCanvas.Instance.ShowMissionComplated(this);
				}
				if (missionCompleted != null) {
					missionCompleted();
				}
				if (this.difficulty != eObjectiveDifficulty.daily) {
					Objectives.Instance.missionCompleted = true;
				}
				// The tutorial hook runs only in mission mode until the mission HUD lesson is done.
				if (!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] && GameMode.gameMode == eGameMode.eGM_Mission && Objectives.missionProgressTutorial != null) {
					Objectives.missionProgressTutorial();           // tutorial
				}
			}
		}
	}

	/// <summary>
	/// Works like UpdateProgress(delta), but counts only when the reported circumstance exactly
	/// equals this one.
	/// </summary>
	public void UpdateProgress (float circumstance, float delta) {
		if (completed)
			return;

		if (!failed && delta > 0 && !completed && circumstance == this.circumstance) {
			this.progress += delta;

			if (this.progress > this.target) {
				this.progress = this.target;
			}
			if (completed) {
				if (FloatingNotificationCanvas.Instance) {
					FloatingNotificationCanvas.Instance.ShowMissionComplated(this);
				}
				if (missionCompleted != null) {
					missionCompleted();
				}
				if (this.difficulty != eObjectiveDifficulty.daily) {
					Objectives.Instance.missionCompleted = true;
				}
				if (!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] && GameMode.gameMode == eGameMode.eGM_Mission && Objectives.missionProgressTutorial != null) {
					Objectives.missionProgressTutorial();           // tutorial
				}
			}
		}
	}

	/// <summary>
	/// Counts only when the reported value is at or below circumstance: with circumstance 0.7, a
	/// report of 0.6 counts and 0.8 does not.
	/// </summary>
	public void UpdateProgressLess (float circumstance, float delta) {
		if (completed)
			return;

		if (!failed && delta > 0 && !completed && circumstance <= this.circumstance) {
			this.progress += delta;

			if (this.progress > this.target) {
				this.progress = this.target;
			}
			if (completed) {
				if (FloatingNotificationCanvas.Instance) {
					FloatingNotificationCanvas.Instance.ShowMissionComplated(this);
				}
				if (missionCompleted != null) {
					missionCompleted.Invoke();
				}
				if (this.difficulty != eObjectiveDifficulty.daily) {
					Objectives.Instance.missionCompleted = true;
				}
				if (!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] && GameMode.gameMode == eGameMode.eGM_Mission && Objectives.missionProgressTutorial != null) {
					Objectives.missionProgressTutorial();           // tutorial
				}
			}
		}
	}

	/// <summary>
	/// Counts only when the reported value is at or above circumstance: with circumstance 3, a
	/// report of 3 or 4 counts and 2 does not.
	/// </summary>
	public void UpdateProgressGreater (float circumstance, float delta) {
		if (completed)
			return;

		if (!failed && delta > 0 && !completed && circumstance >= this.circumstance) {
			this.progress += delta;

			if (this.progress > this.target) {
				this.progress = this.target;
			}
			if (completed) {
				if (FloatingNotificationCanvas.Instance) {
					FloatingNotificationCanvas.Instance.ShowMissionComplated(this);
				}
				if (missionCompleted != null) {
					missionCompleted();
				}
				if (this.difficulty != eObjectiveDifficulty.daily) {
					Objectives.Instance.missionCompleted = true;
				}
				if (!Profile.Instance.tutorials[(int)IngameTutorial.eIngameTutorialSteps.eITS_HUDMission] && GameMode.gameMode == eGameMode.eGM_Mission && Objectives.missionProgressTutorial != null) {
					Objectives.missionProgressTutorial();           // tutorial
				}
			}
		}
	}

	public void DebugComplated () {
		// Marks the objective complete without running any notification, callback or flag update.
		this.progress = this.target;
	}

	/// <summary>
	/// Builds the player-facing text; a type not listed in any case returns String.Empty.
	/// </summary>
	public string GetDescription () {
		string formatString = String.Empty;
		switch (this.type) {
			case eObjective.open1crate:	// Open 1 crate.
			case eObjective.infiniteMode:	// Complete 1 mission in infinite mode.
			case eObjective.missionMode:	// Complete 1 mission Mode mission.
			case eObjective.complateOneMission:
			case eObjective.cardViewing:
			case eObjective.getPlilotPrice:
			case eObjective.getPaintPrice:
			case eObjective.spendSC:
			case eObjective.watchLastEventRanks:
			case eObjective.watchCurrentEventRanks:
			case eObjective.watchGolobalLeaderboard:
				// These formats have no placeholder and are used as they stand.
				formatString = this.format;
				break;

			case eObjective.overtake:	// Overtake <xx> cars.
			case eObjective.nearmiss:	// Have a near miss <xx> times.
			case eObjective.distance:
			case eObjective.usepitlane:	// Finish <xxx> yards on the pit lane
			case eObjective.repairpercent:	// Renair the car up to <xx> percent.
			case eObjective.refuelpercent:	// Get gas to the tank up to <xx> percent.
			case eObjective.fixtirespercent:
			case eObjective.runoutoffuelXtimes:	// Run out of fuel <xx> times.
			case eObjective.wearouttiresXtimes:	// Wear out your tires <xx> times.
			case eObjective.get1dailyreward: // Collect a reward for entering the game <xx> days in a row.
			case eObjective.collectXcoins: // Collect <xxx> coins.
			case eObjective.avoidXaccidents: // Avoid <xx> accidents.
			case eObjective.beatrecord: // Break the <xx> lap mode personal record.
			case eObjective.lanechange: // Change lanes <xx> times.
			case eObjective.draftseconds: // Draft <xx> seconds.
				// {0} receives the target with digit grouping, so 1500 becomes 1,500 under an
				// English culture.
				formatString = string.Format(this.format, this.target.ToString("N0"));
				break;

			case eObjective.dontrepaircarinpit:	// Make it through the pit and don't repair the car.
			case eObjective.dontrefuelcarinpit:	//  Make it through the pit and don't refuel the car.
			case eObjective.dontchangetiresinpit:	// Make it through the pit and don't change tires.
				formatString = string.Format(this.format, this.circumstance);
				break;

			case eObjective.crashinXthlap:	// Crash during <xth> lap.
			case eObjective.donttakedamageintheXthlap:	// Don't take damage in the <xth> lap..
			case eObjective.runoutoffuelintheXthlap:	// Run out of fuel in the <xth> lap.
			case eObjective.wearouttiresinXthlap:	// Wear out your tires in the <xth> lap.
                    string lapOrdinal = string.Empty;
					// Laps 1 to 3 get their own suffix and any other lap gets th, so 4 gives 4th.
					if (this.circumstance == 1) {
						lapOrdinal = "1st";
					} else if (this.circumstance == 2) {
						lapOrdinal = "2nd";
					} else if (this.circumstance == 3) {
						lapOrdinal = "3rd";
					} else {
						lapOrdinal = string.Empty + this.circumstance + "th";
					}
					formatString = string.Format(this.format, lapOrdinal);
				break;

			case eObjective.driveXyardswithlessthenYhealth:	// Drive <xxx> yards with <xx> health.
				// {1} receives the health fraction as a whole percent, truncated, so 0.7 gives 70.
				formatString = string.Format(this.format, this.target.ToString("N0"), (int)(this.circumstance * 100));
				break;
		}

		return formatString;
	}

}
