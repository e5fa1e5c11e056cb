using System;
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
	/// One reward a server day: due on a later day than the last one taken, or before the first.
	/// </summary>
	bool Due
	{
		get { return new TimeSpan(SetupManager.ServerTime.Ticks).Days > new TimeSpan(Profile.Instance.lastDailyReward.Ticks).Days || Profile.Instance.currentDailyRewardDay == 0; }
	}

	/// <summary>
	/// show offers the claim when a reward is due; without it the calendar is only shown.
	/// </summary>
	public void Init(bool show)
	{
		List<DailyGift> gifts = TuningManager.DailyRewards;
		int next = Profile.Instance.currentDailyRewardDay % gifts.Count;
		for (int i = 0; i < days.Length && i < gifts.Count; i++)
		{
			string state = Localization.GetString(i < next ? "DailyReward::Taken" : i > next ? "DailyReward::Later" : Due ? "DailyReward::Today" : "DailyReward::Tomorrow");
			days[i].text = string.Format(Localization.GetString("DailyReward::Day"), i + 1, gifts[i].rewardCount, Localization.GetString("DailyReward::" + gifts[i].giftType), state);
		}
		claimButton.SetActive(show && Due);
	}

	public void Claim()
	{
		if (!Due)
			return;
		Profile profile = Profile.Instance;
		Objectives.Instance.dailyRewardRedeemed = true;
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
		Close();
	}

	public void Close()
	{
		Destroy(gameObject);
	}
}
