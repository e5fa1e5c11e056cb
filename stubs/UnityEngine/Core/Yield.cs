// Stand-in for UnityEngine's yield instructions and Coroutine (engine not available here): EngineHost resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		/// <summary>
		/// The deadline uses this stub's simulated real time, so the wait ends only as frames
		/// advance realtimeSinceStartup, never with the wall clock.
		/// </summary>
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float prog;
		public virtual bool isDone => done;
		public virtual float progress => done ? 1f : prog;
		public bool allowSceneActivation { get; set; } = true;
		internal void Finish() => done = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double waitUntil;
		internal int yieldFrame;
		internal bool finished;
	}
}
