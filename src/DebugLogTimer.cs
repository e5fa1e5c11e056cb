/*
 * Add records real-time timestamps, and Log prints the gap between each consecutive pair, so n
 * calls to Add give n−1 lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugLogTimer {
	List<float> times = new List<float>();

	public DebugLogTimer()
	{
		times = new List<float>();
	}

	public void Add()
	{
		times.Add(Time.realtimeSinceStartup);
	}

	public void Log()
	{
		for (int i = 0; i < times.Count - 1; i++)
		{
			Logger.Log("time[" + i + "] = " + (times[i + 1] - times[i]));
		}
	}
}
