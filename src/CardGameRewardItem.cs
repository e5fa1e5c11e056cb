using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One item in a reward list: a picture with its count, and which kind of frame to show.
/// </summary>
public class CardGameRewardItem : MonoBehaviour
{
    public rewardType type;
    public GameObject itemReward;
    public GameObject driverReward;
    public GameObject carpaintReward;
    public Image RewardImage;
    public Text RewardCount;
}
