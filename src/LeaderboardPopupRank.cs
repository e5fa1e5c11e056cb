/*
 * Represents one leaderboard row. Awake finds the child Text objects named Pos, Name and Score,
 * and FillLine writes all three strings in one shared color.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPopupRank : MonoBehaviour {
    [HideInInspector] public Text Pos;

    [HideInInspector] public Text Name;

    [HideInInspector] public Text Score;

    void Awake()
    {
        Pos = transform.Find("Pos").GetComponent<Text>();
        Name = transform.Find("Name").GetComponent<Text>();
        Score = transform.Find("Score").GetComponent<Text>();              
    }

    /// <summary>
    /// Needs Awake to have run first, since the Text references are only found there.
    /// </summary>
    public void FillLine(string pos, string name, string score, Color color)
    {
        Pos.text = pos;
        Name.text = name;
        Score.text = score;
        Pos.color = color;
        Name.color = color;
        Score.color = color;
    }
}
