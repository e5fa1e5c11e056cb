/*
 * Holds the UI references for one leaderboard row: name, score, order and picture.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookFriend : MonoBehaviour 
{
    public Text name;
    public Text score;
    public Text order;
    public RawImage Image;
}
