using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The welcome gift of a new player's first week. MainMenuCanvas opens it while welcomaGiftDays
/// is 0, so it is given once; Claim pays it and counts it in welcomaGiftDays.
/// </summary>
public class WelcomeGift : MonoBehaviour
{
	[SerializeField]
	private int gold;

	[SerializeField]
	private int cash;

	[SerializeField]
	private Text rewardText;

	[SerializeField]
	private GameObject claimButton;

	/// <summary>
	/// show offers the claim; without it the gift is only shown.
	/// </summary>
	public void Init(bool show)
	{
		rewardText.text = string.Format(Localization.GetString("WelcomeGift::Reward"), gold, cash);
		claimButton.SetActive(show);
	}

	public void Claim()
	{
		Profile.Instance.AddGold(gold, false);
		Profile.Instance.AddSc(cash, false);
		Profile.Instance.welcomaGiftDays++;
		SetupManager.Instance.SaveProfile();
		Destroy(gameObject);
	}
}
