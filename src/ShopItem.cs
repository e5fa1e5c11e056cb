/*
 * Holds a shop entry's purchase identifier and price label, both set in the inspector.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    [SerializeField] string iapID;
    Text rewardText;
    [SerializeField] Text priceText;

    private void Awake()
    {
    }
}
