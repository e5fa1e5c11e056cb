// Stand-in for the Upsight ads and analytics plugin (service not available here): rewarded videos count as watched, the rest is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpsightAdManager
{
	public static UpsightAdManager Instance { get; } = new UpsightAdManager();

	public void RecordCustomEvent(string eventName, Dictionary<string, object> properties = null)
	{
		Debug.Log("UpsightAdManager.RecordCustomEvent: " + eventName + (properties == null ? "" : " " + MiniJSON.Json.Serialize(properties)));
	}

	public void ShowRewardedVideo(string placement, Action<bool> watched)
	{
		Debug.Log("UpsightAdManager.ShowRewardedVideo: " + placement + " (watched)");
		watched(true);
	}

	public void ShowInterstitial()
	{
		Debug.Log("UpsightAdManager.ShowInterstitial");
	}
}
