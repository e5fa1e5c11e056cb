using System;
using UnityEngine;

/// <summary>
/// Turns the first touch into input events: a horizontal swipe in swipe control, or the touch
/// itself in tap control.
/// </summary>
public class Gestures : MonoBehaviour
{
	public static Gestures Instance;

	public event Action<Gesture> EvtOnSwipeLeft;
	public event Action<Gesture> EvtOnSwipeRight;
	public event Action<Gesture> EvtOnTouch;

	/// <summary>
	/// Horizontal travel, as a fraction of the screen width, that makes a swipe.
	/// </summary>
	public float swipeWidth = 0.05f;

	bool swipeControl;
	Gesture gesture = new Gesture();

	void Awake()
	{
		Instance = this;
		swipeControl = Profile.Instance.swipeControl;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public void ChangeControl(bool swipe)
	{
		swipeControl = swipe;
	}

	void Update()
	{
		if (Input.touchCount == 0)
			return;

		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began)
		{
			gesture.clear(touch);
			if (!swipeControl)
			{
				gesture.processed = true;
				if (EvtOnTouch != null)
					EvtOnTouch(gesture);
			}
			return;
		}

		gesture.delta = touch.position - gesture.start;
		gesture.tdelta = Time.time - gesture.tstart;
		// One swipe per touch, raised as soon as it has travelled far enough.
		if (swipeControl && !gesture.processed && Mathf.Abs(gesture.delta.x) > Screen.width * swipeWidth)
		{
			gesture.processed = true;
			Action<Gesture> swipe = gesture.delta.x < 0f ? EvtOnSwipeLeft : EvtOnSwipeRight;
			if (swipe != null)
				swipe(gesture);
		}
	}
}
