/// <summary>
/// A cloud store for saved data, by id. Initialize has nothing to prepare in the base.
/// </summary>
public abstract class CloudSave
{
	public virtual void Initialize()
	{
	}

	public abstract bool IsSaveUiSupported();
	public abstract void ShowSaveUi();
	public abstract void Load(string id, System.Action<LoadResult> result);
	public abstract void Save(string id, CloudSaveData data, System.Action<SaveResult> result);
	public abstract bool IsCloudSaveSupported();
}
