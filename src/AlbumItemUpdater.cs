using UnityEngine;

/// <summary>
/// A card view that the album and the card screens refresh through UpdateItem.
/// </summary>
public abstract class AlbumItemUpdater : MonoBehaviour
{
    public abstract void UpdateItem();
}
