/*
 * Holds a single touch gesture: the start point and time, and the offsets since then. clear resets
 * it from a new touch.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Gesture
{
	// these 3 variables are in absolute system
	public Vector2 start;
	public Vector2 delta;
	public float   tstart;

	public float tdelta;
	public bool  processed = false;

	public void clear(Touch t)
	{
		start     = t.position;
		delta     = Vector2.zero;
		tstart    = Time.time;
		tdelta    = 0;
		processed = false;
	}
}
