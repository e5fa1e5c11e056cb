using UnityEngine;

/// <summary>
/// Asset download request item. 
/// </summary>
public class DownloadItem
{
    /// <summary>
    /// Asset to be downloaded
    /// </summary>
    public string assetName;

    /// <summary>
    /// Location of asset relative to BasePath.
    /// </summary>
    public string assetPath;
}
