// Stand-in for UnityEngine.SceneManagement (engine not available here): scenes are registered by the host as a name,
// a build index and a build action that creates the scene's root objects.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly int handle;
		internal Scene(int handle) { this.handle = handle; }
		SceneManager.Entry Entry => SceneManager.ByHandle(handle);
		public string name => Entry?.name ?? (handle == SceneManager.DontDestroyHandle ? "DontDestroyOnLoad" : null);
		public int buildIndex => Entry?.index ?? -1;
		public GameObject[] GetRootGameObjects() => EngineHost.Roots(handle).ToArray();
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(EngineHost.Roots(handle)); }
		public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
		public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
		public override bool Equals(object o) => o is Scene s && s.handle == handle;
		public override int GetHashCode() => handle;
	}

	public static class SceneUtility
	{
		/// <summary>The build index of the registered scene of that name or path; -1 if there is none.</summary>
		public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.Find(scenePath)?.index ?? -1;
	}

	// A load asked for inside a frame happens at the end of that frame (as Unity does); asked between frames (by the
	// host), at once.
	public static class SceneManager
	{
		internal sealed class Entry { public string name; public int index; public Action build; public int handle; }
		internal const int DontDestroyHandle = -1;
		static readonly List<Entry> scenes = new List<Entry>();
		static int nextHandle, current;
		static Entry pending;
		static (Entry e, AsyncOperation op) waiting;
		internal static int CurrentHandle => current;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static void Register(string name, int buildIndex, Action build)
			=> scenes.Add(new Entry { name = name, index = buildIndex, build = build });
		internal static Entry ByHandle(int handle) => scenes.Find(e => e.handle == handle && handle != 0);
		public static Scene GetActiveScene() => new Scene(current);

		internal static Entry Find(string name) => scenes.Find(s => s.name == name) ?? scenes.Find(s => s.name == Path.GetFileNameWithoutExtension(name));
		static Entry Lookup(string name) => Find(name) ?? Missing("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
		static Entry Lookup(int index) => scenes.Find(s => s.index == index) ?? Missing("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
		static Entry Missing(string error) { Debug.LogError(error); return null; }

		public static void LoadScene(string sceneName) => Request(Lookup(sceneName));
		public static void LoadScene(int sceneBuildIndex) => Request(Lookup(sceneBuildIndex));
		public static AsyncOperation LoadSceneAsync(string sceneName) => Async(Lookup(sceneName));
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Async(Lookup(sceneBuildIndex));

		// The async load reaches 0.9 at once; the switch happens at the end of a frame once activation is allowed.
		static AsyncOperation Async(Entry e)
		{
			if (e == null) return null;
			var op = new AsyncOperation { prog = 0.9f };
			waiting = (e, op);
			return op;
		}
		static void Request(Entry e)
		{
			if (e == null) return;
			pending = e;
			if (!EngineHost.inFrame) EndOfFrame();
		}
		internal static void EndOfFrame()
		{
			var p = pending;
			pending = null;
			if (p != null) Load(p);
			var w = waiting;
			if (w.op == null || !w.op.allowSceneActivation) return;
			waiting = default;
			Load(w.e);
			w.op.Finish();
		}
		static void Load(Entry e)
		{
			foreach (var g in EngineHost.Roots(current)) EngineHost.DestroyNow(g);
			e.handle = current = ++nextHandle;
			e.build();
			if (sceneLoaded != null)
				foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
					try { h(new Scene(current), LoadSceneMode.Single); } catch (Exception x) { Debug.LogException(x); }
		}
		internal static void Reset()
		{
			scenes.Clear();
			nextHandle = current = 0;
			pending = null;
			waiting = default;
			sceneLoaded = null;
		}
	}
}
