using Spirit604.Extensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class Card3DPos contains card and it position on a player.
/// </summary>
[System.Serializable]
public class Card3DPos
{
    public AlbumItem cardItem;
    public Transform followPos;

    public Card3DPos(AlbumItem _cardItem, Transform _followPos)
    {
        cardItem = _cardItem;
        followPos = _followPos;
    }
}

/// <summary>
/// Camera 3d positioner class to render 3d cards player on car.
/// Call AddCardItem() into this script to apply 3d card.
/// </summary>
public class Card3DPositioner : MonoBehaviour
{
    public AlbumItem cardItem;

    [SerializeField]
    private Vector3 scale = new Vector3(0.0005494488f, 0.0005494488f, 0.001098889f);
    public List<Card3DPos> cardList = new List<Card3DPos>();

    /// <summary>
    /// Each call spawns a new copy of the cardItem template, parented here. Tuning is set before
    /// UpdateItem so the copy shows it.
    /// </summary>
    public void AddCardItem(Transform followPos, BaseTuning tuning)
    {
        Card3DPos newCardPos = new Card3DPos(Instantiate(cardItem), followPos);
        newCardPos.cardItem.Tuning = tuning;
        newCardPos.cardItem.transform.parent = transform;
        newCardPos.cardItem.transform.localScale = scale;
        cardList.Add(newCardPos);
        newCardPos.cardItem.UpdateItem();
        newCardPos.cardItem.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs in LateUpdate so each copy takes its followPos pose after that frame's movement.
    /// </summary>
    private void LateUpdate()
    {
        if (cardList.Count > 0)
        {
            for (int i = 0; i < cardList.Count; i++)
            {
                var curItem = cardList[i];
                curItem.cardItem.transform.SetTransform(curItem.followPos);
            }
        }
    }
}
