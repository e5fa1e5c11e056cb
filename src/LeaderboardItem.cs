/*
 * Holds the UI parts that one leaderboard row fills: rank, name, score, picture and highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public Text position;
    public Text name;
    public Text distance;
    public RawImage image;
    public Image playerBG;
}
