/*
 * Holds an upload request: asset name, path and the bytes to send.
 */
using UnityEngine;

public class UploadItem
{
   public string assetName;
   public string assetPath;
   public byte[] data;
}
