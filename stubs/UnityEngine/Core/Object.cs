// Stand-in for UnityEngine's Object, Component, Behaviour and MonoBehaviour (engine not available here):
// null-equality once destroyed, Destroy/Instantiate/Find, component lookup, enabled state, coroutines and Invoke.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool dead;
		internal string objName = "";
		public virtual string name { get => objName; set => objName = value; }
		public override string ToString() => name + " (" + GetType().FullName + ")";
		internal static bool Alive(Object o) => o is not null && !o.dead;

		public static bool operator ==(Object a, Object b) => a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);
		public override bool Equals(object other) => other is Object o ? this == o : other is null && dead;
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineHost.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) EngineHost.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (!Alive(go)) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
		}

		/// <summary>
		/// A shallow MemberwiseClone: reference fields such as lists and arrays stay shared with
		/// the original, while Unity's Instantiate of an asset copies its serialized fields into
		/// new ones.
		/// </summary>
		internal Object CloneAsset() { var c = (Object)MemberwiseClone(); c.objName = objName + "(Clone)"; return c; }
		public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Instantiate(original, null, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Instantiate(original, parent, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
			=> (T)EngineHost.Instantiate(original, null, position, rotation);

		public static T FindObjectOfType<T>() where T : Object { foreach (var o in EngineHost.FindAll(typeof(T))) return (T)o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (var o in EngineHost.FindAll(typeof(T))) l.Add((T)o); return l.ToArray(); }
		public static Object FindObjectOfType(System.Type type) { foreach (var o in EngineHost.FindAll(type)) return o; return null; }
		public static Object[] FindObjectsOfType(System.Type type) => new List<Object>(EngineHost.FindAll(type)).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go.name; set => go.name = value; }
		public bool CompareTag(string tag) => go.CompareTag(tag);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool on = true, awoken, started;
		public bool enabled
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				if (!dead && awoken && go.activeInHierarchy) EngineHost.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => on && !dead && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Runs the routine's first step at once; it stops when the object is deactivated or destroyed.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
			return EngineHost.StartRoutine(this, routine);
		}
		public void StopCoroutine(IEnumerator routine) => EngineHost.StopRoutines(this, routine);
		/// <summary>Calls the method after time seconds of scaled time.</summary>
		public void Invoke(string methodName, float time) => EngineHost.invokes.Add(new EngineHost.InvokeTimer { owner = this, method = methodName, at = Time.timeD + time });
		public static void print(object message) => Debug.Log(message);
	}
}
