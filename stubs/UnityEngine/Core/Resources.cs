// Stand-in for UnityEngine's Resources and TextAsset (engine not available here): assets registered by the host,
// text files under Resources.RootFolder, and blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] data, string name) { this.data = data; objName = name; }
		public string text => Encoding.UTF8.GetString(data);
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	public static class Resources
	{
		/// <summary>The folder that plays the project's Resources folder (the repository's src/Resources).</summary>
		public static string RootFolder { get; set; } = FindRoot();
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		static string FindRoot()
		{
			for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src", "Resources");
			return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
		}

		public static void Register(string path, Object asset) => assets[path] = asset;

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type)
		{
			if (assets.TryGetValue(path, out var a)) { if (type.IsInstanceOfType(a)) return a; if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type); }
			if (loaded.TryGetValue((path, type), out a)) return a;
			string file = FileFor(path);
			if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
				a = new TextAsset(File.ReadAllBytes(file), Path.GetFileName(path));
			else if (type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset) && !typeof(Component).IsAssignableFrom(type)
				&& !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				// Unity's Resources.Load returns null when nothing exists at the path. This stub
				// instead hands back a blank new instance of any concrete non-component type with
				// a parameterless constructor, even when no file is there.
				a = (Object)Activator.CreateInstance(type);
				a.name = Path.GetFileName(path);
			}
			if (a != null) loaded[(path, type)] = a;
			return a;
		}
		static string FileFor(string path)
		{
			var full = Path.Combine(RootFolder, path);
			if (File.Exists(full + ".txt")) return full + ".txt";
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*")) return f;
			return null;
		}

		/// <summary>The assets registered under the folder, and one asset for each file in that folder.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var l = new List<T>();
			var prefix = path.TrimEnd('/') + "/";
			foreach (var kv in assets) if (kv.Key.StartsWith(prefix) && kv.Value is T t) l.Add(t);
			var dir = Path.Combine(RootFolder, path);
			if (Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir))
				{
					var n = Path.GetFileNameWithoutExtension(f);
					if (!assets.ContainsKey(prefix + n) && Load(prefix + n, typeof(T)) is T t && !l.Contains(t)) l.Add(t);
				}
			return l.ToArray();
		}
		internal static void Reset() { assets.Clear(); loaded.Clear(); }
	}
}
