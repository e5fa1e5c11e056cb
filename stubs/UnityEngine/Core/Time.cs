// Stand-in for UnityEngine's Time and Debug (engine not available here): time advanced by EngineHost frames; logs to stdout.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal static double timeD, fixedTimeD, unscaledD;
		public static float time => (float)timeD;
		public static float deltaTime { get; internal set; }
		public static float unscaledTime => (float)unscaledD;
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Unity measures real wall-clock time here. This stub returns the summed unscaled frame
		/// steps, the same value as unscaledTime.
		/// </summary>
		public static float realtimeSinceStartup => (float)unscaledD;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledD += dt;
			deltaTime = dt * timeScale;
			timeD += deltaTime;
		}
		internal static void BeginFixed() { fixedTimeD += fixedDeltaTime; deltaTime = fixedDeltaTime; }
		internal static void Reset()
		{
			timeD = fixedTimeD = unscaledD = 0;
			deltaTime = unscaledDeltaTime = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(message);
		public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
	}
}
