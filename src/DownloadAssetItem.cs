using UnityEngine;

/// <summary>
/// Request parameters for a downloading item
/// </summary>
public class DownloadAssetItem
{

    /// <summary>
    /// Asset name to be downloaded
    /// </summary>
    public string assetName;

    /// <summary>
    /// Location of asset relative to BasePath.
    /// </summary>
    public string assetPath;

    /// <summary>
    /// Local location of the downloaded asset relative to the persistent data path.
    /// </summary>
    public string assetLocalPath;

    /// <summary>
    /// Gets the resulting local URL inside the persistent data path.
    /// </summary>
    /// <value>The local URL.</value>
    public string LocalUrl
    {
        get
        {
            // assetLocalPath "maps" with assetName "a.png" gives persistentDataPath/maps/a.png,
            // and null drops the folder. An empty string is not null and gives a double slash.
            return assetLocalPath != null ? Application.persistentDataPath + "/" + assetLocalPath + "/" + assetName :
                 Application.persistentDataPath + "/" + assetName;
        }
    }

}
