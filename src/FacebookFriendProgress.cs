/*
 * Shows a progress bar toward the next friend above the player on the Facebook leaderboard. Once
 * scores are fetched and sorted, it shows the player's and target friend's pictures and sets the
 * slider maximum to that friend's score. Update then fills the slider with race distance and moves
 * the target up one rank each time it is passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookFriendProgress : MonoBehaviour
{
    public RawImage Me;
    public RawImage Target;
    Slider slider;
    /// <summary>
    /// Player's index in the sorted Friends list; the target is the entry at myRank - 1.
    /// </summary>
    int myRank;
    bool inited;

    private void Awake()
    {
        inited = false;
    }

    public void Start()
    {
        FacebookManager.Instance.GetFriendsLeaderboardPoints((result)=> {
            if (result)
            {
                slider = GetComponent<Slider>();
                FacebookFriendStruct myDatas = FacebookManager.Instance.GetMyDatas();
                myRank = myDatas != null ? myDatas.rank : 0;
                if (Facebook.Unity.FB.IsLoggedIn && FacebookManager.Instance.Friends.Count > 1 && myDatas != null)
                {
                    gameObject.SetActive(true);
                    Me.texture = myDatas.image;
                    // Rank 0 is the top, so no target is set there; for example, rank 3 targets
                    // index 2.
                    if (myRank - 1 >= 0)
                    {
                        Target.texture = FacebookManager.Instance.Friends[myRank - 1].image;
                        slider.maxValue = FacebookManager.Instance.Friends[myRank - 1].score;
                    }
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
            // Set even when the fetch reports false, so Update starts either way.
            inited = true;
        });
    }

    private void Update()
    {
        if(inited)
        {
            slider.value = GameMode.Instance.raceStats.YardDistance;
            if (GameMode.Instance.raceStats.YardDistance >= slider.maxValue)
            {
                myRank--;
                if (myRank - 1 >= 0)
                {
                    Target.texture = FacebookManager.Instance.Friends[myRank - 1].image;
                    slider.maxValue = FacebookManager.Instance.Friends[myRank - 1].score;
                }
            }
        }
    }

}
