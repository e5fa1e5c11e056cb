/*
 * Holds a reward card's Inspector-set position range, reward texts and selection object.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventRewardCard : MonoBehaviour
{
    public Text PositonRange;
    public Text RewardHC;
    public Text RewardFragment;
    public Text RewardSC;

    public GameObject selected;
}
