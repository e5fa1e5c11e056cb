// Stand-in for UnityEngine's Application, PlayerPrefs, Screen and SystemInfo (engine not available here): an Android
// device of fixed shape; data folder chosen by the host; PlayerPrefs kept in PlayerPrefs.txt in that folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		static string dataFolder;
		public static string persistentDataPath
		{
			get
			{
				if (dataFolder == null) dataFolder = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(dataFolder);
				return dataFolder;
			}
			// Unlike Unity, where persistentDataPath is read-only, the host can set the data
			// folder here.
			set => dataFolder = value;
		}
		/// <summary>
		/// Always true here, where Unity gives false in the Editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Only logs the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void Quit() { Debug.Log("Application.Quit"); EngineHost.Quit(); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null && loadedFrom == FilePath) return values;
				loadedFrom = FilePath;
				values = new Dictionary<string, string>();
				if (File.Exists(loadedFrom))
					foreach (var line in File.ReadAllLines(loadedFrom))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return values;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
				if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c); }
				else sb.Append(s[i]);
			return sb.ToString();
		}
		// Each value is typed by a one-letter prefix: i, f or s.
		static void Set(string key, string value) { Values[key] = value; Save(); }
		static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
		/// <summary>
		/// Every Set writes the whole file at once, where Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		public static void SetInt(string key, int value) => Set(key, "i" + value);
		public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, "s" + value);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString());
		}
		internal static void Reset() => values = null;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "device-id.txt");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
		/// <summary>
		/// Fixed values here, where Unity reports the device's own hardware.
		/// </summary>
		public static string graphicsDeviceName => "Stand-in GPU";
		public static int processorCount => 8;
		public static int systemMemorySize => 4096;
	}
}
