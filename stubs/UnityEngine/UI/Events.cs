// Stand-in for UnityEngine.Events' UnityEvent and UnityAction (engine not available here): the calls bound in the
// inspector (a target, its public method and an optional constant argument) are kept through Instantiate, with their
// targets remapped, and run first; listeners added at run time are not copied, and run after them in the order added.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		sealed class PersistentCall { public Object target; public string method; public object argument; public bool hasArgument; }

		readonly List<PersistentCall> persistent = new List<PersistentCall>();

		public int GetPersistentEventCount() => persistent.Count;
		public Object GetPersistentTarget(int index) => persistent[index].target;
		public string GetPersistentMethodName(int index) => persistent[index].method;
		/// <summary>The inspector's part: binds target.method, with a constant argument when hasArgument.</summary>
		public void AddPersistentListener(Object target, string method, bool hasArgument = false, object argument = null)
			=> persistent.Add(new PersistentCall { target = target, method = method, hasArgument = hasArgument, argument = argument });
		/// <summary>The constant argument the inspector shows for a bound call (null when it takes none).</summary>
		public object GetPersistentArgument(int index) => persistent[index].argument;

		protected void InvokePersistent()
		{
			foreach (var p in persistent.ToArray())
			{
				if (!Object.Alive(p.target)) continue;
				MethodInfo m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.First(x => x.Name == p.method && x.GetParameters().Length == (p.hasArgument ? 1 : 0));
				try { m.Invoke(p.target, p.hasArgument ? new[] { p.argument } : null); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke() { InvokePersistent(); foreach (var c in calls.ToArray()) c(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
	}
}
