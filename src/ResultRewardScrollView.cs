/*
 * Fills a scroll view's content with one prefab instance for each reward shown on the results
 * screen. Init first clears any earlier items. For each loot entry it adds a piece card for a
 * driver or paint job, plus a fragment card when compensation is due. It then adds track-mission
 * currency rewards, followed by plain currency rewards from the dictionary. Awake caches the
 * ScrollRect, so Init must run after the component has woken.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ResultRewardScrollView : MonoBehaviour
{
	[SerializeField]
	private GameObject rewardImagePrefab;

	[SerializeField]
	private Sprite chipsSprite;

	[SerializeField]
	private Sprite monsterticketSprite;

	[SerializeField]
	private Sprite cashSprite;

	[SerializeField]
	private Sprite fragmentSprite;

	private ScrollRect scrollRect;

	private void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	public void Init(List<Lootinfo> reward, Dictionary<eRewardType, int> collectableItems)
	{
		// Destroy is deferred to the end of the frame, so removing children while looping over the
		// content transform does not upset the loop, but the old items still count as children
		// until then.
		foreach (Transform child in scrollRect.content)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		if (reward != null)
		{
			foreach (Lootinfo loot in reward)
			{
				BaseTuning info = loot.info;
				// Pieces that push the collected total past info.Pieces are dropped from the shown
				// count: with Pieces 10, collected 12 and pieces 5, the card shows 5 - (12 - 10) =
				// 3. A result of zero or less adds no piece card.
				int count = ((loot.collected <= loot.info.Pieces) ? loot.pieces : (loot.pieces - (loot.collected - loot.info.Pieces)));
				if (count > 0)
				{
					// Any tuning that is not a Pilot is cast to PaintjobTuning, so any other
					// tuning type here would throw an InvalidCastException.
					Sprite image = ((info.Type == eTuningType.Pilot) ? ((DriverTuning)info).DriverImage : ((PaintjobTuning)info).PaintJobImage);
					CardGameRewardItem pieceItem = UnityEngine.Object.Instantiate(rewardImagePrefab, scrollRect.content).GetComponent<CardGameRewardItem>();
					pieceItem.type = ((info.Type == eTuningType.Pilot) ? rewardType.driver : rewardType.carpaint);
					pieceItem.itemReward.SetActive(false);
					pieceItem.driverReward.SetActive(info.Type == eTuningType.Pilot);
					pieceItem.carpaintReward.SetActive(info.Type != eTuningType.Pilot);
					pieceItem.transform.localScale = Vector3.one;
					pieceItem.RewardImage.sprite = image;
					string text = ((count > 1) ? "pieces" : "piece");
					pieceItem.RewardCount.text = count + text;
				}
				// Compensation is shown as fragments: FragmentPieces for the item times
				// loot.compensate, formatted with group separators by N0.
				if (loot.compensate > 0)
				{
					CardGameRewardItem fragmentItem = UnityEngine.Object.Instantiate(rewardImagePrefab, scrollRect.content).GetComponent<CardGameRewardItem>();
					fragmentItem.transform.localScale = Vector3.one;
					fragmentItem.RewardImage.sprite = fragmentSprite;
					fragmentItem.RewardCount.text = (TuningManager.Instance.FragmentPieces(loot.info) * loot.compensate).ToString("N0");
				}
			}
		}
		if (collectableItems == null)
		{
			return;
		}
		// Two passes over the same dictionary put every track-mission reward before every plain
		// currency reward, whatever the dictionary order; keys of any other type are skipped in
		// both passes.
		foreach (KeyValuePair<eRewardType, int> missionReward in collectableItems)
		{
			if (missionReward.Key != eRewardType.eRT_SC_TrackMission && missionReward.Key != eRewardType.eRT_MonsterTicket_TrackMission && missionReward.Key != eRewardType.eRT_Chips_TrackMission)
			{
				continue;
			}
			CardGameRewardItem missionItem = UnityEngine.Object.Instantiate(rewardImagePrefab, scrollRect.content).GetComponent<CardGameRewardItem>();
			missionItem.transform.localScale = Vector3.one;
			switch (missionReward.Key)
			{
			case eRewardType.eRT_SC_TrackMission:
				missionItem.RewardImage.sprite = cashSprite;
				break;
			case eRewardType.eRT_Chips_TrackMission:
				missionItem.RewardImage.sprite = chipsSprite;
				break;
			case eRewardType.eRT_MonsterTicket_TrackMission:
				missionItem.RewardImage.sprite = monsterticketSprite;
				break;
			}
			missionItem.RewardCount.text = missionReward.Value.ToString("N0");
		}
		foreach (KeyValuePair<eRewardType, int> collectable in collectableItems)
		{
			if (collectable.Key != eRewardType.eRT_SC && collectable.Key != eRewardType.eRT_MonsterTicket && collectable.Key != eRewardType.eRT_Chips)
			{
				continue;
			}
			CardGameRewardItem collectItem = UnityEngine.Object.Instantiate(rewardImagePrefab, scrollRect.content).GetComponent<CardGameRewardItem>();
			collectItem.transform.localScale = Vector3.one;
			switch (collectable.Key)
			{
			case eRewardType.eRT_SC:
				collectItem.RewardImage.sprite = cashSprite;
				break;
			case eRewardType.eRT_Chips:
				collectItem.RewardImage.sprite = chipsSprite;
				break;
			case eRewardType.eRT_MonsterTicket:
				collectItem.RewardImage.sprite = monsterticketSprite;
				break;
			}
			collectItem.RewardCount.text = collectable.Value.ToString("N0");
		}
	}
}
