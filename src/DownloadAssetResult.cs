/// <summary>
/// Download operation result
/// </summary>
public class DownloadAssetResult 
{
    public ResultState result;

    public string asset;

    /// <summary>
    /// Local URL is relative to the persistent data path
    /// </summary>
    public string local_url;

    public string message;

    /// <summary>
    /// Values are stored as given; local_url is not combined with the persistent data path here.
    /// </summary>
    public DownloadAssetResult(ResultState state, string asset, string local_url, string message)
    {
        this.result = state;
        this.asset = asset;
        this.local_url = local_url;
        this.message = message;
    }
}
