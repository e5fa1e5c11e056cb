// Stand-in for UnityEngine's Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip and StateMachineBehaviour
// (engine not available here): parameters are recorded; the current state moves by tables the host fills, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo { public int shortNameHash; }
	public class AnimationClip : Object { public float length; }
	public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips = new AnimationClip[0]; }

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		// Transitions, filled by the host as the controllers hold them: "State/trigger" -> state (from that state) or
		// "trigger" -> state (from any state); and state -> the state that follows once it has played (one frame).
		public static readonly Dictionary<string, string> TriggerStates = new Dictionary<string, string>();
		public static readonly Dictionary<string, string> StateExits = new Dictionary<string, string>();
		// Animation events: a state's clip that calls a method of the object's scripts at its end, and its length in seconds.
		public static readonly Dictionary<string, (float length, string method)> ClipEvents = new Dictionary<string, (float, string)>();
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();

		// The state the controller starts in (set by the host as the controller holds it), and the state it is in now.
		public string DefaultState = "New State";
		string current;
		public string CurrentState { get => current ?? DefaultState; set => current = value; }
		public RuntimeAnimatorController runtimeAnimatorController;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		readonly List<string> triggers = new List<string>();
		int entered, updated;
		float played;

		public static int StringToHash(string name) { int h = (int)Png.Crc(System.Text.Encoding.UTF8.GetBytes(name)); names[h] = name; return h; }
		public void SetTrigger(string name) { Advance(); if (!triggers.Contains(name)) triggers.Add(name); }
		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetInteger(string name, int value) => parameters[name] = value;
		// Back to the start: default state, no parameters or triggers set.
		public void Rebind() { current = null; parameters.Clear(); triggers.Clear(); entered = updated = Time.frameCount; }
		public void Play(string stateName) { Advance(); entered = Time.frameCount; CurrentState = stateName; }
		public void Play(int stateNameHash) => Play(names.TryGetValue(stateNameHash, out var n) ? n : stateNameHash.ToString());

		// The clip plays from its start each time the object is shown.
		void OnEnable() => played = 0f;
		void Update()
		{
			if (ClipEvents.TryGetValue(CurrentState, out var e) && played < e.length && (played += Time.deltaTime) >= e.length)
				foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour script) EngineHost.Send(script, e.method);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { Advance(); return new AnimatorStateInfo { shortNameHash = StringToHash(CurrentState) }; }

		// Runs the updates of the frames before this one that were not looked at yet (an animator updates only while
		// enabled and active): each takes one transition; triggers are used up by the transition they fire.
		void Advance()
		{
			int now = Time.frameCount;
			while (updated < now - 1)
				if (!enabled || !gameObject.activeInHierarchy || !Step(++updated)) updated = now - 1;
		}

		bool Step(int frame)
		{
			string next = null;
			if (entered < frame && StateExits.TryGetValue(CurrentState, out next)) { }
			else foreach (var t in triggers)
					if (TriggerStates.TryGetValue(CurrentState + "/" + t, out next) || TriggerStates.TryGetValue(t, out next)) { triggers.Remove(t); break; }
			if (next == null) return false;
			CurrentState = next;
			entered = frame;
			return true;
		}
	}
}
