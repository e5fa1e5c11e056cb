using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown in the main menu once an event the player raced has ended: the reward of the player's rank
/// tier. Claim pays it and takes the event off Profile.notRewardedEvents, so it is paid once.
/// </summary>
public class EventRewardPopup : MonoBehaviour
{
	[SerializeField]
	private Text eventName;

	[SerializeField]
	private EventRewardCard card;

	private SponsorEvent sponsorEvent;
	private SponsorEventReward reward;

	/// <summary>
	/// rank indexes the event's Rewards, one per tier from the leader down.
	/// </summary>
	public void Init(SponsorEvent sponsorEvent, int rank)
	{
		this.sponsorEvent = sponsorEvent;
		reward = sponsorEvent.Rewards[rank];
		eventName.text = sponsorEvent.Name;
		card.PositonRange.text = SponsoredEventManager.CATEGORYNAME[rank];
		card.RewardHC.text = reward.RewardHC.ToString("N0");
		card.RewardFragment.text = reward.RewardFragment.ToString();
		card.RewardSC.text = reward.RewardSC.ToString("N0");
	}

	public void Claim()
	{
		Profile profile = Profile.Instance;
		profile.AddGold(reward.RewardHC, false);
		profile.Fragment = (int)profile.Fragment + reward.RewardFragment;
		profile.AddSc(reward.RewardSC, false);
		profile.notRewardedEvents = profile.notRewardedEvents.Replace(sponsorEvent.LeaderboardID + ";", string.Empty);
		SetupManager.Instance.SaveProfile();
		Destroy(gameObject);
	}
}
