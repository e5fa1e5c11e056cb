/// <summary>
/// Carries a download outcome: result state, asset name, message and the raw bytes, which stay null
/// unless passed.
/// </summary>
public class DownloadResult 
{
    public ResultState result;

    public string asset;

    public string message;

    public byte[] data;

    public DownloadResult(ResultState state, string asset, string message, byte[] data = null)
    {
        this.result = state;
        this.asset = asset;
        this.message = message; 
        this.data = data;   
    }


}
