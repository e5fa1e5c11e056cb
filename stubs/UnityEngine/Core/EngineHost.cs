// Stand-in for the Unity engine's player loop (engine not available here): the host program drives frames through
// EngineHost; it sends the Unity messages by reflection, resumes coroutines, runs Invoke timers, destroys and clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>
		/// Frame length here is this fixed value set by the host, not measured from a real clock as
		/// in Unity.
		/// </summary>
		public static float FrameTime = 1f / 30f;
		public static bool HasQuit { get; private set; }
		internal static bool buildingAsset, inFrame;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
		static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal sealed class InvokeTimer { public MonoBehaviour owner; public string method; public double at; }

		/// <summary>Objects created inside build are assets (prefabs): no messages, not in any scene, found by no Find.</summary>
		public static GameObject BuildAsset(Func<GameObject> build)
		{
			bool was = buildingAsset;
			buildingAsset = true;
			try { return build(); } finally { buildingAsset = was; }
		}

		// ---- messages ----
		static MethodInfo Method(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && !mi.IsGenericMethodDefinition && (m == null || mi.GetParameters().Length == argc)) m = mi;
			return methods[(type, name, argc)] = m;
		}
		internal static object Send(Object target, string name, object[] args = null)
		{
			var m = Method(target.GetType(), name, args?.Length ?? 0);
			if (m == null) return null;
			int n = m.GetParameters().Length;
			if (n != 0 && n != (args?.Length ?? 0)) return null;
			try { return m.Invoke(target, n == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		static void Broadcast(string name, object[] args = null)
		{
			foreach (var b in behaviours.ToArray()) if (b.awoken && !b.dead) Send(b, name, args);
		}

		// ---- life cycle ----
		internal static void Added(Component c, bool wake = true)
		{
			if (c.go.asset) return;
			if (c is Collider col) Physics.colliders.Add(col);
			if (c is Rigidbody rb) Physics.bodies.Add(rb);
			if (c is Behaviour b) { behaviours.Add(b); if (wake) Wake(b); }
		}
		static void Wake(Behaviour b)
		{
			if (b.dead || !b.go.activeInHierarchy) return;
			if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
			if (b.on && !b.dead && b.go.activeInHierarchy) Send(b, "OnEnable");
		}
		static List<GameObject> Affected(GameObject g, List<GameObject> into)
		{
			into.Add(g);
			foreach (var c in g.transform.children.ToArray()) if (c.go.selfActive) Affected(c.go, into);
			return into;
		}
		internal static void ActiveChanged(GameObject g, bool was)
		{
			if (g.asset || g.dead || g.activeInHierarchy == was) return;
			if (!was) { Activate(g); return; }
			foreach (var x in Affected(g, new List<GameObject>()))
				foreach (var c in x.comps.ToArray())
					if (c is Behaviour b && b.awoken && b.on && !b.dead)
					{
						Send(b, "OnDisable");
						if (b is MonoBehaviour mb) StopRoutines(mb, null);
					}
		}
		static void Activate(GameObject g)
		{
			foreach (var x in Affected(g, new List<GameObject>()))
				foreach (var c in x.comps.ToArray()) if (c is Behaviour b) Wake(b);
		}

		internal static void QueueDestroy(Object obj, float t) => destroys.Add((obj, t <= 0 ? -1 : Time.timeD + t));
		internal static void DestroyNow(Object obj)
		{
			if (obj.dead) return;
			if (obj is GameObject g)
			{
				var all = new List<GameObject>();
				void Collect(GameObject x) { all.Add(x); foreach (var c in x.transform.children) Collect(c.go); }
				Collect(g);
				var active = all.FindAll(x => x.activeInHierarchy);
				foreach (var x in active) foreach (var c in x.comps.ToArray()) if (c is Behaviour b && b.awoken && b.on && !b.dead) Send(b, "OnDisable");
				foreach (var x in all) foreach (var c in x.comps.ToArray()) if (c is Behaviour b && b.awoken && !b.dead) Send(b, "OnDestroy");
				if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
				foreach (var x in all)
				{
					x.dead = true;
					objects.Remove(x);
					foreach (var c in x.comps) Gone(c);
				}
			}
			else if (obj is Component c)
			{
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				if (c is Behaviour b && b.awoken)
				{
					if (b.on && c.go.activeInHierarchy) Send(b, "OnDisable");
					Send(b, "OnDestroy");
				}
				c.go.comps.Remove(c);
				Gone(c);
			}
			else obj.dead = true;
		}
		static void Gone(Component c)
		{
			c.dead = true;
			if (c is Behaviour b) behaviours.Remove(b);
			if (c is MonoBehaviour mb) { StopRoutines(mb, null); invokes.RemoveAll(i => i.owner == mb); }
		}

		// ---- queries ----
		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (var g in objects.ToArray())
			{
				if (g.dead || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (var c in g.comps.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}
		internal static List<GameObject> Roots(int scene) => objects.FindAll(g => g.transform.parentT == null && g.sceneHandle == scene);

		// ---- Instantiate ----
		internal static Object Instantiate(Object original, Transform parent, Vector3? pos, Quaternion? rot)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.go;
			if (srcGo == null) return original.CloneAsset();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var copy = CloneTree(srcGo, map);
			copy.objName = srcGo.objName + "(Clone)";
			var st = srcGo.transform;
			var t = copy.transform;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			else if (parent == null) { t.position = st.position; t.rotation = st.rotation; }
			var pairs = new List<KeyValuePair<object, object>>(map);
			foreach (var kv in pairs)
				if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
			foreach (var kv in pairs)
				if (kv.Value is Component cc) Added(cc, false);
			if (copy.activeInHierarchy && !copy.asset) Activate(copy);
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject s, Dictionary<object, object> map)
		{
			var c = new GameObject(s.objName, s.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			c.selfActive = s.selfActive;
			c.tag = s.tag;
			c.layer = s.layer;
			map[s] = c;
			map[s.transform] = c.transform;
			c.transform.CopyFrom(s.transform);
			foreach (var sc in s.comps)
			{
				if (sc is Transform) continue;
				var nc = (Component)Activator.CreateInstance(sc.GetType(), true);
				nc.go = c;
				if (sc is Behaviour sb) ((Behaviour)nc).on = sb.on;
				c.comps.Add(nc);
				map[sc] = nc;
			}
			foreach (var ch in s.transform.children)
			{
				var cc = CloneTree(ch.go, map);
				cc.transform.parentT = c.transform;
				c.transform.children.Add(cc.transform);
			}
			return c;
		}
		static bool EngineBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			// Copies every instance field not marked [NonSerialized], private and readonly ones
			// too; Unity's Instantiate copies only serialized fields (public or [SerializeField],
			// never readonly), so other fields keep the source's value here but come out with
			// their defaults in Unity.
			for (var t = src.GetType(); !EngineBase(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && Copy(f.GetValue(src), map, out var v)) f.SetValue(dst, v);
		}
		// Unity's rules: [NonSerialized] fields keep the copy's own value; values and strings copied, Objects inside the copy remapped, lists/arrays and [Serializable]
		// classes copied; other references (dictionaries, delegates...) are not serialized: the copy keeps its own.
		static bool Copy(object v, Dictionary<object, object> map, out object r)
		{
			r = v;
			if (v == null || v is string || v.GetType().IsValueType) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
			if (map.TryGetValue(v, out var done)) { r = done; return true; }
			var type = v.GetType();
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) if (Copy(a.GetValue(i), map, out var e)) na.SetValue(e, i);
				r = map[v] = na;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var nl = (IList)Activator.CreateInstance(type);
				map[v] = nl;
				foreach (var e in src) nl.Add(Copy(e, map, out var ce) ? ce : e);
				r = nl;
				return true;
			}
			if ((type.Attributes & TypeAttributes.Serializable) != 0 && !(v is Delegate) && !(type.Namespace ?? "").StartsWith("System"))
			{
				var n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				map[v] = n;
				CopyFields(v, n, map);
				r = n;
				return true;
			}
			return false;
		}

		// ---- coroutines and Invoke ----
		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			routines.Add(c);
			Advance(c);
			return c;
		}
		/// <summary>Stops the owner's routines started with that enumerator (all of them when it is null).</summary>
		internal static void StopRoutines(MonoBehaviour owner, IEnumerator root)
		{
			foreach (var c in routines) if (c.owner == (object)owner && (root == null || c.root == root)) c.finished = true;
		}
		static void Advance(Coroutine c)
		{
			while (!c.finished)
			{
				if (c.stack.Count == 0) { c.finished = true; return; }
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.finished = true; return; }
				if (!moved) { c.stack.Pop(); continue; }
				var y = top.Current;
				c.wait = y;
				c.yieldFrame = Time.frameCount;
				switch (y)
				{
					case WaitForSeconds w: c.waitUntil = Time.timeD + w.seconds; return;
					case CustomYieldInstruction cy: if (!cy.keepWaiting) continue; return;
					case Coroutine co: if (co.finished) continue; return;
					case IEnumerator e: c.stack.Push(e); continue;
					default: return;
				}
			}
		}
		static bool Ready(Coroutine c, int phase)
		{
			if (c.wait is WaitForEndOfFrame) return phase == 1;
			if (phase != 0 || c.yieldFrame >= Time.frameCount) return false;
			switch (c.wait)
			{
				case WaitForSeconds _: return Time.timeD >= c.waitUntil;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case Coroutine co: return co.finished;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
		static void Resume(int phase)
		{
			foreach (var c in routines.ToArray())
			{
				if (c.finished) continue;
				if (!Object.Alive(c.owner) || !c.owner.go.activeInHierarchy) { c.finished = true; continue; }
				if (Ready(c, phase)) Advance(c);
			}
			routines.RemoveAll(c => c.finished);
		}
		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (Time.timeD < i.at || !invokes.Remove(i)) continue;
				if (Object.Alive(i.owner)) Send(i.owner, i.method);
			}
		}

		// ---- the frame ----
		static void Each(string message, bool start = false)
		{
			foreach (var b in behaviours.ToArray())
			{
				if (b.dead || !b.isActiveAndEnabled || b.started == start) continue;
				if (start) { b.started = true; if (Send(b, "Start") is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e); }
				else Send(b, message);
			}
		}
		/// <summary>One frame of FrameTime seconds.</summary>
		public static void Step()
		{
			inFrame = true;
			Time.BeginFrame(FrameTime);
			Each("Start", true);
			float dt = Time.deltaTime;
			while (Time.timeScale > 0 && Time.fixedDeltaTime > 0 && Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
			{
				Time.BeginFixed();
				Each("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = dt;
			Each("Update");
			Resume(0);
			RunInvokes();
			Each("LateUpdate");
			Resume(1);
			foreach (var d in destroys.ToArray())
				if (d.at < 0 || d.at <= Time.timeD) { destroys.Remove(d); if (Object.Alive(d.obj)) DestroyNow(d.obj); }
			inFrame = false;
			SceneManager.EndOfFrame();
			Input.EndFrame();
		}
		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }
		public static void ApplicationPause(bool paused) => Broadcast("OnApplicationPause", new object[] { paused });
		/// <summary>
		/// Sends OnApplicationQuit and only sets HasQuit; unlike Unity's Application.Quit, frames
		/// go on while the host calls Step, and objects get no OnDisable or OnDestroy until Reset.
		/// </summary>
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			HasQuit = true;
		}
		/// <summary>Destroys every object and clears the stand-in's static state, for a fresh run.</summary>
		public static void Reset()
		{
			// As the application ends: OnDisable to everything, then OnDestroy.
			var roots = objects.FindAll(g => g.transform.parentT == null);
			foreach (var g in roots) g.SetActive(false);
			foreach (var g in roots) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear();
			HasQuit = buildingAsset = inFrame = false;
			Time.Reset();
			Random.InitState(Environment.TickCount);
			Input.EndFrame();
			Physics.Reset();
			SceneManager.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			LayerMask.Reset();
		}
	}
}
