/*
 * Saves and loads one Google Play Games snapshot through PlayGamesPlatform. Save and Load both
 * open the same "MyData" slot, whatever id they are given. The shared m_saving flag tells
 * SavedGameOpened whether to commit mData or read the data. The flag and mData are shared, so a
 * save and a load that overlap can take the other's branch. Results go to every callback stored in
 * saveResults or loadResults, and entries are never removed.
 */
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

public class GooglePlayCloudSave : CloudSave
{
	private bool m_saving;
	private byte[] mData;
	/// <summary>
	/// The keys are the ids given to Save. Each save outcome is passed to every stored callback.
	/// </summary>
	private Dictionary<string, System.Action<SaveResult>> saveResults = new Dictionary<string, System.Action<SaveResult>>();
	private Dictionary<string, System.Action<LoadResult>> loadResults = new Dictionary<string, System.Action<LoadResult>>();

	public override void Initialize()
	{
		base.Initialize();

	}
	public override bool IsSaveUiSupported()
	{
		return false;
	}
	public override void ShowSaveUi()
	{
	}

	void OnSaveSnapshotSucceeded()
	{
		foreach (var pair in saveResults)
		{
			pair.Value(new SaveResult(true));
		}
	}

	void OnSaveSnapshotFailed(string error)
	{
		foreach (var pair in saveResults)
		{
			pair.Value(new SaveResult(false, error));
		}
	}

	/// <summary>
	/// Without sign-in or network, the error is given straight to result and nothing is stored.
	/// </summary>
	public override void Load(string id, System.Action<LoadResult> result)
	{
		Logger.Log("isSignedIn: " + SocialManager.Instance.IsLoggedIn());
		if (!SocialManager.Instance.IsLoggedIn())
		{
			if (result != null)
			{
				result(new LoadResult(null, "Not signed in"));
			}
			return;
		}

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (result != null)
			{
				result(new LoadResult(null, "No internet connection"));
			}
			return;
		}

		// The callback is stored under the id; a new one for the same id replaces it.
		loadResults[id] = result;
		m_saving = false;
		((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution("MyData", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, SavedGameOpened);
	}

	/// <summary>
	/// When not signed in, only a log line is written and result is never called.
	/// </summary>
	public override void Save(string id, CloudSaveData data, System.Action<SaveResult> result)
	{
		if (SocialManager.Instance.IsLoggedIn())
		{
			Debug.Log("Saving progress to the cloud... filename: " + data.name);
			m_saving = true;
			saveResults[id] = result;
			mData = data.data;
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution("MyData", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, SavedGameOpened);
		}
		else
		{
			Debug.Log("Not authenticated!");
		}
	}

	private void SavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		// An open failure is logged and told to the callbacks of the save or load that asked.
		if (status == SavedGameRequestStatus.Success)
		{
			if (m_saving)
			{
				// The metadata update is empty, so only the bytes saved in mData are written.
				SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder()
														  .Build();

				((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game, updatedMetadata, mData, OnSavedGameWritten);
			}
			else
			{
				((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, OnSavedGameDataRead);
			}
		}
		else
		{
			Debug.LogWarning("Error opening game: " + status);
			if (m_saving) OnSaveSnapshotFailed(status.ToString());
			else OnLoadSnapshotFailed(status.ToString());
		}
	}

	public void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			OnSaveSnapshotSucceeded();
		}
		else OnSaveSnapshotFailed(status.ToString());
	}

	public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
	{
		if (status == SavedGameRequestStatus.Success)
		{
			foreach (var pair in loadResults)
			{
				// Every stored load callback gets the same bytes, labelled with its own key.
				pair.Value(new LoadResult(new CloudSaveData { name = pair.Key, data = data }));
			}
		}
		else OnLoadSnapshotFailed(status.ToString());
	}

	void OnLoadSnapshotFailed(string error)
	{
		foreach (var pair in loadResults)
		{
			pair.Value(new LoadResult(null, error));
		}
	}

	public override bool IsCloudSaveSupported()
	{
		Logger.LogError("Nincs készen!");
		return true;
	}
}
