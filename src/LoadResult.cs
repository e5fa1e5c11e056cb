/// <summary>
/// data is null when the load failed; error then says why.
/// </summary>
public class LoadResult
{
    public CloudSaveData data;
    public string error;

    public LoadResult(CloudSaveData data, string error = null)
    {
        this.data = data;
        this.error = error;
    }
}
