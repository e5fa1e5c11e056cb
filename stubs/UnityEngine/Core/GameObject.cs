// Stand-in for UnityEngine's GameObject (engine not available here): components, active state, tag, layer, scene, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool selfActive = true, asset;
		internal int sceneHandle;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			objName = name;
			asset = EngineHost.buildingAsset;
			sceneHandle = SceneManagement.SceneManager.CurrentHandle;
			var t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.go = this;
			comps.Add(t);
			if (!asset) EngineHost.objects.Add(this);
			foreach (var c in components) if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
		}

		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag here; Unity rejects a tag not defined in the Tag Manager
		/// with an error.
		/// </summary>
		public string tag { get => tagName; set => tagName = value; }
		/// <summary>
		/// Any int is kept here; Unity takes only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool CompareTag(string tag) => tagName == tag;
		public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.sceneHandle);
		public bool activeSelf => selfActive;
		public bool activeInHierarchy
		{
			get { for (var t = transform; t != null; t = t.parentT) if (!t.go.selfActive) return false; return !dead; }
		}
		public void SetActive(bool value)
		{
			if (value == selfActive) return;
			bool was = activeInHierarchy;
			selfActive = value;
			EngineHost.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in r.types) if (req != null && GetComponent(req) == null) AddComponent(req);
			if (type == typeof(RectTransform)) return transform is RectTransform rt ? rt : transform.ToRect();
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			EngineHost.Added(c);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
		// The object itself is always searched; its children only when active, unless includeInactive.
		internal IEnumerable<GameObject> Tree(bool includeInactive, bool self = true)
		{
			if (!self && !includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var ch in transform.children.ToArray())
				foreach (var g in ch.go.Tree(includeInactive, false)) yield return g;
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) { foreach (var g in Tree(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); foreach (var g in Tree(includeInactive)) foreach (var c in g.comps) if (c is T t) l.Add(t); return l.ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parentT) if (t.go.activeInHierarchy) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
	}
}
