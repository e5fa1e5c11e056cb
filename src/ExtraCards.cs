/*
 * Leaves the album for the shop by destroying the album canvas before opening the shop canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraCards : MonoBehaviour
{

    public void CreateFavoriteCard()
    {
    }

    public void GoToShop()
    {
        CanvasManager.Instance.DestroyAlbumCanvas();
        CanvasManager.Instance.CreateShopCanvas(0, 0);
    }
}
