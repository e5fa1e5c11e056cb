// Stand-in for Google Play Games' platform (service not available here): becomes the active Social platform, signs in through the one it replaced, and keeps saved games in a folder.
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		// Where saved games are written; null: "savedgames" in Application.persistentDataPath.
		public static string SavedGamesFolder;
		public static bool DebugLogEnabled;
		public static PlayGamesPlatform Instance { get; private set; }

		ISocialPlatform local; // the platform that signs the local user in
		public SavedGameClient SavedGame { get; } = new SavedGameClient();

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate()
		{
			if (Instance == null) InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
			if (Social.Active != Instance)
			{
				Instance.local = Social.Active;
				Social.Active = Instance;
			}
			return Instance;
		}

		public ILocalUser localUser => local.localUser;
		public void ShowAchievementsUI() => local.ShowAchievementsUI();
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1 }

	public enum ConflictResolutionStrategy { UseLongestPlaytime }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
	}

	class SavedGameMetadata : ISavedGameMetadata
	{
		public string Filename { get; set; }
	}

	public class SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
		}
	}

	// Each saved game is one file of its name in PlayGamesPlatform.SavedGamesFolder. With one local
	// copy there is never a conflict to resolve.
	public class SavedGameClient
	{
		static string PathOf(string filename) => Path.Combine(PlayGamesPlatform.SavedGamesFolder ?? Path.Combine(Application.persistentDataPath, "savedgames"), filename);

		static void Log(string message) { if (PlayGamesPlatform.DebugLogEnabled) Debug.Log("PlayGames: " + message); }

		// What opening a saved game answers: Success, unless a test sets an error (the service not reached).
		public static SavedGameRequestStatus OpenStatus = SavedGameRequestStatus.Success;

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(PathOf(filename)));
			Log("open " + filename);
			callback(OpenStatus, new SavedGameMetadata { Filename = filename });
		}

		// A saved game never written reads as no bytes.
		public void ReadBinaryData(ISavedGameMetadata metadata, System.Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			string path = PathOf(metadata.Filename);
			byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			Log("read " + metadata.Filename + ": " + data.Length + " bytes");
			completedCallback(SavedGameRequestStatus.Success, data);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
			Log("commit " + metadata.Filename + ": " + updatedBinaryData.Length + " bytes");
			callback(SavedGameRequestStatus.Success, metadata);
		}
	}
}
