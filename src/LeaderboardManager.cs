/*
 * Fills a leaderboard screen with rows from either a global online board or the player's friends.
 * SetLeaderBoardMode clears both containers and then branches. Global mode requests 50 entries,
 * builds ranked rows and highlights the current user. If the user is not among those entries,
 * GetPersonalScore adds a separate row with a tier label. Friends mode builds rows when already
 * logged in and otherwise starts a login; while enabled, the LeaderboardUpdate event rebuilds the
 * friends rows. A connection panel covers each request until its reply arrives, and failures open
 * an error panel whose retry repeats the same call.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardManager : MonoBehaviour
{
	[SerializeField] GameObject LeaderboardItem;
	[SerializeField] Transform Container;
	[SerializeField] Transform playerContainer;
	bool globalLeaderboard = true;

	/// <summary>
	/// The stored mode is reapplied on every enable, so reopening the screen rebuilds rows from
	/// fresh data; the subscription is removed again in OnDisable.
	/// </summary>
	private void OnEnable()
	{
		SetLeaderBoardMode(globalLeaderboard);
		FacebookManager.Instance.LeaderboardUpdate += InitFacebookLeaderboard;
	}

	private void OnDisable()
	{
		FacebookManager.Instance.LeaderboardUpdate -= InitFacebookLeaderboard;
	}

	public void SetLeaderBoardMode(bool mode)
	{
		globalLeaderboard = mode;
		// Unity's Destroy takes effect after the current frame's update, so the children stay
		// enumerable while this loop runs.
		foreach (Transform item in playerContainer)
		{
			Destroy(item.gameObject);
		}
		foreach (Transform item in Container)
		{
			Destroy(item.gameObject);
		}
		// This flag is set in both modes, not only when the global board is chosen.
		Objectives.Instance.watchedGlobalLeaderboard = true;
		if (mode)
		{
			SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
			FirebaseManager.Instance.GetLeaderboard("Leaderboards/global", 50, delegate (List<LeaderboardEntry> result)
			{
				if (result != null)
				{
					SetupManager.Instance.ShowPanel(ActivePanel.None);


					// Shows whether the current user's uid was among the returned entries, which
					// decides whether a separate personal lookup is needed.
					bool foundInTop50 = false;

					// Ranks are 1-based and follow the order in which the entries were returned.
					int count = 1;
					foreach (var entry in result)
					{
						LeaderboardItem li = Instantiate(LeaderboardItem, Container).GetComponent<LeaderboardItem>();

						li.distance.text = entry.Score.ToString();
						li.name.text = entry.NickName;
						li.position.text = (count++).ToString();
						li.image.gameObject.SetActive(false);

						if (entry.Uid.Equals(FirebaseManager.Instance.UserID))
						{
							foundInTop50 = true;
							li.playerBG.gameObject.SetActive(true);
						}
						else
						{
							li.playerBG.gameObject.SetActive(false);
						}
					}

					if (!foundInTop50)
					{
						GetPersonalScore(result);
					}

				}
				else
				{
					SetupManager.Instance.ShowServerErrorPanel(() =>
					{
						SetLeaderBoardMode(mode);
					});
				}
			}
				);
		}
		else
		{
			if (FacebookManager.Instance.IsLoggedIn)
			{
				InitFacebookLeaderboard();
			}
			else
			{
				FacebookManager.Instance.FBlogin();
			}
		}
	}

	void InitFacebookLeaderboard()
	{
		SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
		FacebookManager.Instance.GetFriendsLeaderboardPoints(delegate (bool success)
		{
			SetupManager.Instance.ShowPanel(ActivePanel.None);
			// The rows shown before (an earlier update's) are replaced, as on a mode switch.
			foreach (Transform item in playerContainer)
			{
				Destroy(item.gameObject);
			}
			foreach (Transform item in Container)
			{
				Destroy(item.gameObject);
			}
			// Rank is the friend's list index plus one. The player's own row goes into the main
			// list for indexes below 50; otherwise it goes into playerContainer, so index 60 shows
			// rank 61 there. Rows for other friends always go into the main list.
			for (int i = 0; i < FacebookManager.Instance.Friends.Count; i++)
			{
				LeaderboardItem Item;
				if (FacebookManager.Instance.Friends[i].itsMe)
				{
					if (i < 50)
						Item = Instantiate(LeaderboardItem, Container).GetComponent<LeaderboardItem>();
					else
						Item = Instantiate(LeaderboardItem, playerContainer).GetComponent<LeaderboardItem>();

					Item.playerBG.gameObject.SetActive(true);
				}
				else
				{
					Item = Instantiate(LeaderboardItem, Container).GetComponent<LeaderboardItem>();
				}

				Item.distance.text = FacebookManager.Instance.Friends[i].score.ToString();
				Item.name.text = FacebookManager.Instance.Friends[i].name;
				Item.position.text = (i + 1).ToString();

				Item.image.gameObject.SetActive(true);
				Item.image.texture = FacebookManager.Instance.Friends[i].image;
			}
		});
	}

	void GetPersonalScore(List<LeaderboardEntry> result)
	{
		SetupManager.Instance.ShowPanel(ActivePanel.ConnectionPanel);
		FirebaseManager.Instance.GetUserScore("Leaderboards/global", (entry) =>
		{		
			SetupManager.Instance.ShowPanel(ActivePanel.None);
			// A row is added only when the lookup succeeded and the score is positive. A failed
			// lookup retries through the error panel, while a success with no score adds nothing.
			// The tier is measured against the last listed score: with 1000 there, 700 or more
			// reads RACERS, 300 to 699 DRIVERS, and lower ROOKIES.
			if (entry.Key == true && entry.Value != null && entry.Value.Score > 0)
			{
				float fameOfLast = result[result.Count - 1].Score;
				LeaderboardItem li = Instantiate(LeaderboardItem, playerContainer).GetComponent<LeaderboardItem>();
				var value = entry.Value;
				li.distance.text = value.Score.ToString();
				li.name.text = value.NickName;
				if (value.Score >= fameOfLast * 0.7f)
					li.position.text = "RACERS";
				else
				if (value.Score >= fameOfLast * 0.3f)
					li.position.text = "DRIVERS";
				else
					li.position.text = "ROOKIES";
				li.playerBG.gameObject.SetActive(true);
				li.image.gameObject.SetActive(false);
			}
			else
			if (entry.Key == false)
			{
				SetupManager.Instance.ShowServerErrorPanel(() =>
				{
					GetPersonalScore(result);
				});
			}
		}, null);
	}
}
