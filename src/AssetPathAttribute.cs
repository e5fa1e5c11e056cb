/*
 * Attribute for a field that records an asset filter, a single folder to search and whether to
 * drop the file extension; internal fields keep these for code elsewhere to read.
 */
using UnityEngine;

public sealed class AssetPathAttribute : PropertyAttribute
{
    internal string filter;

    internal bool cutoffExtension;

    /// <summary>
    /// Always holds exactly one folder, filled by the constructor.
    /// </summary>
    internal string[] searchInFolders = new string[1];

    public AssetPathAttribute(string filter, string searchInFolder, bool cutoffExtension = true)
    {
        this.filter = filter;
        searchInFolders[0] = searchInFolder;
        this.cutoffExtension = cutoffExtension;
    }
}
