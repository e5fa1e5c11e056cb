using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily login calendar: one cell per day of TuningManager.DailyRewards. currentDailyRewardDay
/// counts the rewards taken, so day currentDailyRewardDay % days is the one to claim; after the
/// last day the calendar starts again at day 1.
/// </summary>
public class DailyRewardPopup : MonoBehaviour
{
	[SerializeField]
	private Text[] days;

	[SerializeField]
	private GameObject claimButton;

	/// <summary>
	/// show offers the claim; without it the calendar is only shown.
	/// </summary>
	public void Init(bool show)
	{
		List<DailyGift> gifts = TuningManager.DailyRewards;
		int today = Profile.Instance.currentDailyRewardDay % gifts.Count;
		for (int i = 0; i < days.Length && i < gifts.Count; i++)
		{
			string state = Localization.GetString(i < today ? "DailyReward::Taken" : i == today ? "DailyReward::Today" : "DailyReward::Later");
			days[i].text = string.Format(Localization.GetString("DailyReward::Day"), i + 1, gifts[i].rewardCount, Localization.GetString("DailyReward::" + gifts[i].giftType), state);
		}
		claimButton.SetActive(show);
	}

	public void Claim()
	{
		Profile profile = Profile.Instance;
		DailyGift gift = TuningManager.DailyRewards[profile.currentDailyRewardDay % TuningManager.DailyRewards.Count];
		switch (gift.giftType)
		{
			case DailyRewardType.Sc:
				profile.AddSc(gift.rewardCount, false);
				break;
			case DailyRewardType.Hc:
				profile.AddGold(gift.rewardCount, false);
				break;
			case DailyRewardType.fragment:
				profile.Fragment = (int)profile.Fragment + gift.rewardCount;
				break;
			case DailyRewardType.fuel:
				Profile.Energy.Increse(gift.rewardCount);
				break;
		}
		profile.currentDailyRewardDay++;
		profile.lastDailyReward = SetupManager.ServerTime;
		SetupManager.Instance.SaveProfile();
		Destroy(gameObject);
	}
}
