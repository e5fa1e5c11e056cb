// Stand-in for UnityEngine's Input (engine not available here): no device; tests and the host feed keys, mouse clicks
// and touches for the current frame, which end when EngineHost.Step finishes it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27, Space = 32, F = 102, F12 = 293 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public Vector3 rotationRateUnbiased { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<int> buttons = new HashSet<int>();
		static readonly List<Touch> touchList = new List<Touch>();
		public static Gyroscope gyro { get; private set; } = new Gyroscope();

		/// <summary>A press and release of the key within the current frame.</summary>
		public static void SimulateKey(KeyCode key) => keys.Add(key);
		/// <summary>A click (press and release) of the mouse button within the current frame.</summary>
		public static void SimulateClick(int button) => buttons.Add(button);
		/// <summary>A touch seen in the current frame.</summary>
		public static void SimulateTouch(Touch touch) => touchList.Add(touch);

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
		public static bool GetMouseButtonUp(int button) => buttons.Contains(button);
		public static int touchCount => touchList.Count;
		public static Touch GetTouch(int index) => touchList[index];

		internal static void EndFrame()
		{
			keys.Clear();
			buttons.Clear();
			touchList.Clear();
		}
	}
}
