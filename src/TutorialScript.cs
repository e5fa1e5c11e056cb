using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the in-race lessons. IngameTutorial shows a lesson's object while it runs and asks
/// IsFinished every frame; the entries without a lesson use this class as it is and never finish.
/// </summary>
public class TutorialScript : MonoBehaviour
{
	[SerializeField]
	protected Text info;
	[SerializeField]
	protected Image panel;

	protected bool finished;
	/// <summary>
	/// Set by a lesson that writes into its own info box instead of the tutorial canvas.
	/// </summary>
	protected bool simple_texting;

	private bool stopped;

	public virtual bool IsFinished()
	{
		return finished;
	}

	/// <summary>
	/// Shows text the way IngameTutorial.SetIdleInfo does; an empty text hides the box. With
	/// changeTime, stopTime pauses the game and takes the controls away until a call without it,
	/// and closing such a pause outside the pit gives the car its short no-damage time. Without
	/// changeTime the lesson keeps the time scale to itself.
	/// </summary>
	protected void SetInfoText(string text, bool stopTime, string userID = null, int locationID = 0, bool showSkip = true, bool changeTime = true, string tutorialEvent = "TAP TO CONTINUE")
	{
		if (simple_texting) {
			info.text = text;
		} else {
			CanvasManager.Instance.EnableGuiTutorialCanvas(true);
			CanvasManager.Instance.guiTutorialCanvas.SetTutorialInfobox(text, userID, locationID, tutorialEvent, showSkip);
		}

		if (!changeTime)
			return;

		if (stopped && !stopTime) {
			if (!GameMode.Instance.splinecar.InPit())
				GameMode.Instance.car.NoDamage();
			GameMode.Instance.carcontrol.SetControlEnabled(true);
		}

		Time.timeScale = stopTime ? 0f : 1f;

		if (stopTime)
			GameMode.Instance.carcontrol.SetControlEnabled(false);

		stopped = stopTime;
	}
}
