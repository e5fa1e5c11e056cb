// Stand-in for UnityEngine's AssetBundle (engine not available here): a bundle file is plain text, one scene path a line
// (scenes that the host has registered by that name).
using System;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string[] scenes;
		public static AssetBundle LoadFromFile(string path) =>
			File.Exists(path) ? new AssetBundle { scenes = Array.FindAll(File.ReadAllLines(path), l => l.Length > 0), name = Path.GetFileName(path) } : null;
		public string[] GetAllScenePaths() => (string[])scenes.Clone();
		public void Unload(bool unloadAllLoadedObjects) => scenes = new string[0];
	}
}
