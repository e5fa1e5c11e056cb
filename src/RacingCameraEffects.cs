/*
 * Serializable camera setting; the inspector limits the road-angle roll factor to 0–5.
 */
using UnityEngine;

[System.Serializable]
public class RacingCameraEffects {
	[Range(0,5)]
	public float rollWithRoadAngle = 2;
}
