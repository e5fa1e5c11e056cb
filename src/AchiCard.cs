/*
 * Shows one achievement as a UI card. AchievementCanvas sets thisAchievement right after
 * instantiating the card, before Start reads it. Start picks one of three looks: already
 * collected, ready to collect, or in progress. CollectReward grants the gold, marks the
 * achievement collected, saves the profile, raises AchievementCanvas.blisterHC and records
 * analytics events. The completion marker then appears at once, or after the reward animation has
 * played through when a reward object is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AchiCard : MonoBehaviour
{
    public Achievement thisAchievement;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text rewardText;
    [SerializeField]
    private GameObject collectButton;
    [SerializeField]
    private Image backGround;
    [SerializeField]
    private ProgressBar progressBar;

    [SerializeField]
    private GameObject completeObject;
    [SerializeField]
    private Image achiBadge;
    [SerializeField]
    private GameObject reward;
	private int rewardEffectIdle;

    void Start()
	{
        if (thisAchievement.rewardCollected)
        {
            backGround.color = new Color(0.7f, 0.7f, 0.7f);
            collectButton.SetActive(false);
            completeObject.SetActive(true);
        }
        else if (thisAchievement.actualSteps == thisAchievement.maxSteps)
        {
            collectButton.SetActive(true);
            backGround.color = new Color(1, 0.5882353f, 0);
        }
        else
        {
            collectButton.SetActive(false);
        }

        nameText.text = thisAchievement.Name;
        // The description acts as a format string, with maxSteps filling {0}.
        descriptionText.text = string.Format(thisAchievement.Description, thisAchievement.maxSteps);
        rewardText.text = thisAchievement.HCReward.ToString();

        progressBar.MaxValue = thisAchievement.maxSteps;
        progressBar.CurrentValue = thisAchievement.actualSteps;

        achiBadge.sprite = thisAchievement.badge;
		if(reward != null)
		{
			rewardEffectIdle = Animator.StringToHash("Idle");
		}
	}

    public void CollectReward()
    {
        if (thisAchievement != null)
        {
            SoundManager.Play(SfxArrayEnum.Button_01_Cash);
            Profile.Instance.AddGold(thisAchievement.HCReward);
            backGround.color = new Color(0.7f, 0.7f, 0.7f);
            collectButton.SetActive(false);

            // Pushing steps past maxSteps keeps the equality check in Start from treating the card
            // as collectable again.
            thisAchievement.actualSteps = thisAchievement.maxSteps + 1;
            thisAchievement.rewardCollected = true;

            Profile.Instance.shouldNotifyAchievement--;
            SetupManager.Instance.SaveProfile();

            AchievementCanvas.blisterHC = true;

			if(reward != null)
			{
				StartCoroutine(GlowRoutine());
			}
			else
			{
				completeObject.SetActive(true);
				Transform parent = transform.parent;
				// Re-parenting to the same parent moves the card to the last sibling, which puts
				// collected cards at the end of a layout.
				transform.SetParent(null);
				transform.SetParent(parent);
			}
           
            if (UpsightAdManager.Instance != null)
            {
                string analyticEventType = "resource.gold.gained.achievement_claimed." + thisAchievement.HCReward;
                UpsightAdManager.Instance.RecordCustomEvent(analyticEventType);

                analyticEventType = "engage.achievement.gold_claimed." + thisAchievement.HCReward;
                UpsightAdManager.Instance.RecordCustomEvent(analyticEventType);
            }
        }
    }

	private IEnumerator GlowRoutine()
	{
		Animator animator = reward.GetComponent<Animator>();
		animator.SetTrigger("start");

		// The first loop waits for the trigger to leave Idle, and the second waits for the return
		// to Idle. The marker therefore shows only after the full animation.
		while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == rewardEffectIdle)
		{
			yield return null;
		}
		while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != rewardEffectIdle)
		{
			yield return null;
		}
		completeObject.SetActive(true);
		Transform parent = this.transform.parent;
		this.transform.SetParent(null);
		this.transform.SetParent(parent);
	}
}
