/*
 * Shows the end-of-run results screen. Init writes the distance, records analytics events, picks
 * the reason text, icon and flag for how the run ended, fills the reward list and decides whether
 * coin doubling is offered or applied at once. Update then animates the money, bonus and total
 * texts toward coins, bonus and total. Doubling comes from a rewarded video, a purchase or an
 * active subscription, and each raises total and credits the profile again. The share view hides
 * the normal layout, mutes sound and pauses game time until CloseShareResults restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResultsCanvas : MonoBehaviour
{
	public int coins;

	public int bonus;

	public int distance;

	[SerializeField]
	private Text Distance;

	[SerializeField]
	private Text Money;

	[SerializeField]
	private Text BonusMoney;

	[SerializeField]
	private Text TotalMoney;

	[SerializeField]
	private GameObject doubleButtons;

	public Text gameOverReason;

	private Profile profile;

	[SerializeField]
	private Sprite fuelIamge;

	[SerializeField]
	private Sprite crashIamge;

	[SerializeField]
	private Sprite tireIamge;

	[SerializeField]
	private Image iconIamge;

	[SerializeField]
	private GameObject allMissionCompleted;

	[SerializeField]
	private GameObject failedObject;

	[SerializeField]
	private GameObject rewards;

	[SerializeField]
	private GameObject RTResult;

	[SerializeField]
	private GameObject background;

	[SerializeField]
	private GameObject videoButton;

	[SerializeField]
	private ResultRewardScrollView rewardScrollView;

	[Space(20f)]
	public GameObject openShare;

	public GameObject closeShare;

	public GameObject shareButton;

	public GameObject top;

	public GameObject bottom;

	public GameObject screenShotObject;

	public Image trackLogo;

	public Text screenShotDistance;

	private Canvas resultsCanvas;

	private Camera photoCamera;

	private int cullingMask;

	[Space(20f)]
	[SerializeField]
	private bool fadeBG;

	private int total;

	private int pickedUpCoins;

	private List<Lootinfo> reward;

	private Dictionary<eRewardType, int> collectableItems;

	[SerializeField]
	private float tranMul = 0.3f;

	[SerializeField]
	private List<Image> imagesToFade = new List<Image>();

	private List<float> imagesOrigTrans = new List<float>();

	private TextCounter moneyCounter = new TextCounter(0.5f);

	private TextCounter bonusCounter = new TextCounter(0.5f);

	private TextCounter totalCounter = new TextCounter(1f);

	/// <summary>
	/// Init reads profile and collectableItems.Count, so Awake must have run and collectableItems
	/// must not be null. The counters are reset to zero so Update counts up from there.
	/// </summary>
	public void Init(int distance, int coins, int bonus, List<Lootinfo> reward, Dictionary<eRewardType, int> collectableItems)
	{
		this.coins = coins;
		this.distance = distance;
		this.bonus = bonus;
		total = bonus + coins;
		Distance.text = distance.ToString("N0") + " yd";
		this.reward = reward;
		this.collectableItems = collectableItems;
		Money.text = moneyCounter.Set(0);
		BonusMoney.text = bonusCounter.Set(0);
		TotalMoney.text = totalCounter.Set(0);
		// Substring(4) drops the first four characters of the lowercased game mode name, and a
		// shorter name would throw; every event below builds its name the same way.
		UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + (coins + bonus));
		switch (GameMode.Instance.gameOverReason)
		{
		case GameMode.eGameOverReason.Gas:
			gameOverReason.text = "OUT OF FUEL";
			iconIamge.sprite = fuelIamge;
			UIRenderTexture.Instance.SetFlag(RTResult, FlagTYpes.red, FlagPos.results);
			UpsightAdManager.Instance.RecordCustomEvent("gameover_reason.out_of_fuel." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + distance);
			break;
		case GameMode.eGameOverReason.Piston:
			gameOverReason.text = "CRASHED";
			iconIamge.sprite = crashIamge;
			UIRenderTexture.Instance.SetFlag(RTResult, FlagTYpes.red, FlagPos.results);
			UpsightAdManager.Instance.RecordCustomEvent("gameover_reason.crashed." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + distance);
			break;
		case GameMode.eGameOverReason.Tire:
			gameOverReason.text = "TIRES WORN OUT";
			iconIamge.sprite = tireIamge;
			UIRenderTexture.Instance.SetFlag(RTResult, FlagTYpes.red, FlagPos.results);
			UpsightAdManager.Instance.RecordCustomEvent("gameover_reason.tire_worn_out." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + distance);
			break;
		case GameMode.eGameOverReason.Finished:
			SetFade();
			gameOverReason.text = "ALL MISSION COMPLETED";
			iconIamge.gameObject.SetActive(false);
			UIRenderTexture.Instance.SetFlag(RTResult, FlagTYpes.checker, FlagPos.results);
			UpsightAdManager.Instance.RecordCustomEvent("gameover_reason.all_mission_completed." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + distance);
			allMissionCompleted.SetActive(true);
			failedObject.SetActive(false);
			break;
		default:
			gameOverReason.text = "UNKNOWN";
			iconIamge.gameObject.SetActive(false);
			UIRenderTexture.Instance.SetFlag(RTResult, FlagTYpes.red, FlagPos.results);
			UpsightAdManager.Instance.RecordCustomEvent("gameover_reason.unknown." + GameMode.gameMode.ToString().ToLower().Substring(4) + "." + distance);
			break;
		}
		// The reward panel shows if either source has entries: no loot and two collectables gives
		// 0 + 2 > 0, so the scroll view is filled. A null reward list counts as zero.
		if (collectableItems.Count + ((reward != null) ? reward.Count : 0) > 0)
		{
			rewardScrollView.Init(reward, collectableItems);
			rewards.SetActive(true);
		}
		else
		{
			rewards.SetActive(false);
		}
		// The double offer appears only in Campaign and only when the doubling item is inactive,
		// since that item doubles coins automatically below.
		if (GameMode.gameMode == eGameMode.Campaign)
		{
			doubleButtons.SetActive(!profile.newSubscriptionItemActive);
		}
		else
		{
			doubleButtons.SetActive(false);
		}
		TuningManager.Instance.lowCrate.UpdateTime();
		TuningManager.Instance.mediumCrate.UpdateTime();
		TuningManager.Instance.heavyCrate.UpdateTime();
		// Doubling is applied at once for an active soft-cash subscription in any mode, or for the
		// doubling item only in Campaign.
		if (profile.scSubscriptionActive || (profile.newSubscriptionItemActive && GameMode.gameMode == eGameMode.Campaign))
		{
			DoubleCoinsMounth();
		}
	}

	private void OnEnable()
	{
		// While the canvas is enabled, the escape handler list holds BackToMenu; OnDisable removes
		// it again.
		CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
	}

	private void OnDisable()
	{
		CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
	}

	/// <summary>
	/// The else-if chain advances one counter per frame. Bonus moves only in frames where the money
	/// counter's Update returns false, and total only when both return false, so the counts play in
	/// sequence. Total is re-read each frame, so a later doubling retargets its counter.
	/// </summary>
	private void Update()
	{
		if (moneyCounter.Update(coins))
		{
			Money.text = moneyCounter.Text;
		}
		else if (bonusCounter.Update(bonus))
		{
			BonusMoney.text = bonusCounter.Text;
		}
		else if (totalCounter.Update(total))
		{
			TotalMoney.text = totalCounter.Text;
		}
	}

	private void Awake()
	{
		profile = Profile.Instance;
	}

	/// <summary>
	/// Fading out stores each image's alpha and multiplies it by tranMul, so alpha 1 with tranMul
	/// 0.3 becomes 0.3. Fading back reads the stored values by index, so a fade-out must come
	/// first.
	/// </summary>
	private void SetFade(bool fadeOut = true)
	{
		if (0 >= imagesToFade.Count || !fadeBG)
		{
			return;
		}
		for (int i = 0; i < imagesToFade.Count; i++)
		{
			Color color = imagesToFade[i].color;
			if (fadeOut)
			{
				imagesOrigTrans.Add(color.a);
				color = new Color(color.r, color.g, color.b, color.a * tranMul);
			}
			else
			{
				color = new Color(color.r, color.g, color.b, imagesOrigTrans[i]);
			}
			imagesToFade[i].color = color;
		}
	}

	/// <summary>
	/// Only a successful video doubles. With coins 100 and bonus 50, total becomes 300 and another
	/// 150 goes to the profile; the buttons then hide and the profile is saved.
	/// </summary>
	public void DoubleCoins()
	{
		UpsightAdManager.Instance.ShowRewardedVideo("doublecash", delegate(bool succes)
		{
			if (succes)
			{
				doubleButtons.SetActive(false);
				total = (coins + bonus) * 2;
				profile.AddSc(coins + bonus, true);
				UpsightAdManager.Instance.RecordCustomEvent("ads.watched.cash_50_percent_increase." + GameMode.gameMode.ToString().ToLower().Substring(4));
				UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.cash_50_percent_increase." + (coins + bonus));
				SetupManager.Instance.SaveProfile();
			}
		});
	}

	/// <summary>
	/// A successful purchase also turns off ads and halves the energy charge step. The item starts
	/// 30 days after an active soft-cash subscription began, or at server time otherwise, then
	/// doubles this run's coins and saves.
	/// </summary>
	public void BuyCoinDublerItem()
	{
		if (!profile.newSubscriptionItemActive)
		{
			InAppManager.Instance.Microtransactions.BuyProduct("com.garvanix.nascarrush_money_boost", true, delegate(Microtransactions.BuyProductResult result)
			{
				if (result.success)
				{
					profile.noAds = true;
					if (profile.scSubscriptionActive)
					{
						profile.NewSubscriptionItemStart = profile.SCsubscriptionStart.AddDays(30.0);
					}
					else
					{
						profile.NewSubscriptionItemStart = SetupManager.ServerTime;
					}
					profile.newSubscriptionItemActive = true;
					Profile.Energy.SetChargeTime(new TimeSpan(Profile.Energy.ChargeTimeStep.Ticks / 2));
					doubleButtons.SetActive(false);
					DoubleCoinsMounth();
					SetupManager.Instance.SaveProfile();
				}
			});
		}
		else
		{
			CanvasManager.Instance.CreatePopupCanvas("Popup::Title_21", "Popup::Message_23", "Button::Ok");
		}
	}

	/// <summary>
	/// Sets total to twice coins plus bonus and credits another coins plus bonus without saving;
	/// BuyCoinDublerItem saves afterwards.
	/// </summary>
	public void DoubleCoinsMounth()
	{
		total = (coins + bonus) * 2;
		profile.AddSc(coins + bonus, true);
		UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.gained.double_cash." + (coins + bonus));
	}

	public void BackToMenu()
	{
		CanvasManager.Instance.DestroyResultsCanvas();
		CanvasManager.Instance.CreateLoadingCanvas(new RaceTrack
		{
			Length = 0f,
			PrefabName = "Main Menu",
			NameID = "ELBETIA Rush"
		});
	}

	/// <summary>
	/// A restart costs one energy, and with no charge left nothing happens. The profile is saved
	/// before the current track reloads.
	/// </summary>
	public void Restart()
	{
		if (Profile.Energy.Charge > 0)
		{
			Profile.Energy.Decrease(1);
			SetupManager.Instance.SaveProfile();
			CanvasManager.Instance.DestroyResultsCanvas();
			CanvasManager.Instance.CreateLoadingCanvas(TuningManager.currentTrack);
		}
	}

	public void OpenShareScreen()
	{
		SoundManager.muteMaster(true);
		CameraManager.Instance.CreateShareCamera();
		bottom.SetActive(false);
		top.SetActive(false);
		background.SetActive(false);
		screenShotObject.SetActive(true);
		closeShare.SetActive(false);
		shareButton.SetActive(false);
		trackLogo.sprite = TuningManager.currentTrack.TrackLogoSprite;
		screenShotDistance.text = "DISTANCE: " + distance + " YD";
		closeShare.SetActive(true);
		shareButton.SetActive(true);
		// Time scale 0 freezes the game behind the share view until CloseShareResults sets it back
		// to 1.
		Time.timeScale = 0f;
	}

	public void ShareResults()
	{
		// The buttons are hidden so they stay out of the screenshot. They come back once the
		// capture is done; the share follows only if it succeeded.
		closeShare.SetActive(false);
		shareButton.SetActive(false);
		SocialManager.Instance.CaptureScreenshot(delegate(bool result)
		{
			closeShare.SetActive(true);
			shareButton.SetActive(true);
			if (result)
			{
				SocialManager.Instance.ShareScreenShot();
			}
		});
	}

	private IEnumerator SetButtonsInteractable()
	{
		// A realtime wait is used because a scaled wait would never finish while the share view
		// holds the time scale at 0.
		yield return new WaitForSecondsRealtime(1f);
		closeShare.SetActive(true);
		shareButton.SetActive(true);
		closeShare.GetComponent<Button>().interactable = true;
		shareButton.GetComponent<Button>().interactable = true;
	}

	public void CloseShareResults()
	{
		closeShare.SetActive(false);
		shareButton.SetActive(false);
		bottom.SetActive(true);
		top.SetActive(true);
		screenShotObject.SetActive(false);
		Time.timeScale = 1f;
		background.SetActive(true);
		SoundManager.muteMaster(false);
	}
}
