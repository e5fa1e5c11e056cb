/// <summary>
/// Holds download progress as bytes transferred against the total byte count.
/// </summary>
public class DownloadProgressState
{
    public long bytesTransferred;
    public long totalByteCount;
}
