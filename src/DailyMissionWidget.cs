/*
 * Shows the three daily missions, their shared reward and a single action button whose meaning
 * depends on progress. It reads mission data from Objectives and reward and claim state from
 * Profile. UpdateMissions picks one of three states: claim the reward, pay skipPrice gold to skip
 * unfinished missions, or, once claimed, pay newPrice gold or watch a video for new missions.
 * Claiming, skipping and renewing all change Profile, refresh the widget and save the profile.
 * Update redraws the countdown every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyMissionWidget : MonoBehaviour
{
    /// <summary>
    /// Gold cost of replacing missions before the reward has been claimed.
    /// </summary>
    [SerializeField]
    private int skipPrice = 5;
    /// <summary>
    /// Gold cost of replacing missions after the reward has been claimed.
    /// </summary>
    [SerializeField]
    private int newPrice = 20;

    [SerializeField]
    private Text mission1Description;
    [SerializeField]
    private GameObject mission1Toogle;
    [SerializeField]
    private ProgressBar mission1Progress;

    [SerializeField]
    private Text mission2Description;
    [SerializeField]
    private GameObject mission2Toogle;
    [SerializeField]
    private ProgressBar mission2Progress;

    [SerializeField]
    private Text mission3Description;
    [SerializeField]
    private GameObject mission3Toogle;
    [SerializeField]
    private ProgressBar mission3Progress;

    [SerializeField]
    private Sprite monsterTicket;
    [SerializeField]
    private Sprite sc;
    [SerializeField]
    private Sprite hc;
    [SerializeField]
    private Sprite fragmant;
    [SerializeField]
    private Sprite fuel;
    [SerializeField]
    private Sprite chips;


    [SerializeField]
    private Text timer;
    [SerializeField]
    private GameObject Open;
    [SerializeField]
    private GameObject Skip;
    [SerializeField]
    private GameObject NewActivityVideo;
    [SerializeField]
    private GameObject rewardHolder;
    [SerializeField]
    private Text[] missionCompleteText;
    [SerializeField]
    private GameObject[] Fades;
    [SerializeField]
    private Text ButtonText;
    [SerializeField]
    private GameObject currency;
    [SerializeField]
    private Text RewardTimer;
    [SerializeField]
    private Text price;

    /// <summary>
    /// Set when a soft cash or gold reward is granted, so OnDisable can run the matching profile
    /// check.
    /// </summary>
    bool blisterSC, blisterHC;

    void OnEnable()
    {
        // Refreshes on every enable so the widget reflects mission progress made while it was
        // hidden.
        UpdateMissions();
    }

    void OnDisable()
    {
        // Runs only for flags set when the widget closes: claiming soft cash or gold sets the
        // matching flag.
        if (blisterHC)
            Profile.Instance.CheckBlisterForGold();
        if (blisterSC)
            Profile.Instance.CheckBlisterForSC();
    }

    public void UpdateMissions()
    {
        // A null mission leaves its row showing whatever it held before.
        if (Objectives.Instance.dailyMission1 != null)
        {
            mission1Description.text = Objectives.Instance.dailyMission1.GetDescription();
            mission1Progress.MaxValue = Objectives.Instance.dailyMission1.target;
            mission1Progress.CurrentValue = Objectives.Instance.dailyMission1.progress;
            mission1Toogle.SetActive(Objectives.Instance.dailyMission1.completed);
        }
        if (Objectives.Instance.dailyMission2 != null)
        {
            mission2Description.text = Objectives.Instance.dailyMission2.GetDescription();
            mission2Progress.MaxValue = Objectives.Instance.dailyMission2.target;
            mission2Progress.CurrentValue = Objectives.Instance.dailyMission2.progress;
            mission2Toogle.SetActive(Objectives.Instance.dailyMission2.completed);
        }
        if (Objectives.Instance.dailyMission3 != null)
        {
            mission3Description.text = Objectives.Instance.dailyMission3.GetDescription();
            mission3Progress.MaxValue = Objectives.Instance.dailyMission3.target;
            mission3Progress.CurrentValue = Objectives.Instance.dailyMission3.progress;
            mission3Toogle.SetActive(Objectives.Instance.dailyMission3.completed);
        }

        // Completed and unclaimed: the button claims the reward, with no price and no video
        // option.
        if (Objectives.Instance.DailyMissionCompleted && !Profile.Instance.dailyMissionClaimed)
        {
            foreach (var item in missionCompleteText)
            {
                item.text = "CLAIM THE REWARD";
            }
            foreach (var item in Fades)
            {
                item.SetActive(false);
            }
            RewardTimer.gameObject.SetActive(false);
            price.text = string.Empty;
            currency.SetActive(false);
            ButtonText.text = "CLAIM REWARD";
            NewActivityVideo.SetActive(false);
        }
        else if (Objectives.Instance.DailyMissionCompleted && Profile.Instance.dailyMissionClaimed)
        {
            foreach (var item in missionCompleteText)
            {
                item.text = "REWARD CLAIMED";
            }
            foreach (var item in Fades)
            {
                item.SetActive(true);
            }
            RewardTimer.gameObject.SetActive(true);
            RewardTimer.text = "REWARD";
            price.text = newPrice.ToString();
            currency.SetActive(true);
            ButtonText.text = "NEW ACTIVITIES";
            NewActivityVideo.SetActive(true);
        }
        else
        {
            foreach (var item in missionCompleteText)
            {
                item.text = "FINISH THE OTHER DAILY ACTIVITIES TO CLAIM THE REWARD";
            }
            foreach (var item in Fades)
            {
                item.SetActive(false);
            }
            RewardTimer.gameObject.SetActive(true);
            RewardTimer.text = "REWARD";
            price.text = skipPrice.ToString();
            currency.SetActive(true);
            ButtonText.text = "SKIP ACTIVITIES";
            NewActivityVideo.SetActive(false);

        }

         // Only the sprite depends on the reward type; an unknown type is logged and keeps the
         // previous sprite.
         switch (Profile.Instance.dailyMisssionsReward)
         {
         case DailyMisssionsReward.monsterTicket:
             rewardHolder.GetComponent<Image>().sprite = monsterTicket;
             break;
            case DailyMisssionsReward.Sc:
                rewardHolder.GetComponent<Image>().sprite = sc;
                break;
            case DailyMisssionsReward.Hc:
                rewardHolder.GetComponent<Image>().sprite = hc;
                break;
            case DailyMisssionsReward.fragment:
                rewardHolder.GetComponent<Image>().sprite = fragmant;
                break;
            case DailyMisssionsReward.fuel:
                rewardHolder.GetComponent<Image>().sprite = fuel;
                break;
            case DailyMisssionsReward.chips:
                rewardHolder.GetComponent<Image>().sprite = chips;
                break;
            default:
                Debug.Log(Profile.Instance.dailyMisssionsReward);
                break;
         }
        // "N0" adds group separators with no decimals, so 1500 shows as "1,500" under an English
        // culture.
        rewardHolder.GetComponentInChildren<Text>().text = Profile.Instance.dailyMisssionsRewardCount.ToString("N0");
    }

    public void NewDailyMissions()
    {
        // When a reward is claimable, the button claims it directly; otherwise it asks to confirm
        // the gold price.
        if (Objectives.Instance.DailyMissionCompleted && !Profile.Instance.dailyMissionClaimed)
        {
            OpenDaily();
        }
        else
        {
            // The shown price uses the same claimed-flag test that ChangeDailyMissions applies
            // when charging.
            CanvasManager.Instance.CreatePopupCanvas("Popup::Title_10", "Popup::Message_10", "Button::Yes", ChangeDailyMissions, CanvasManager.Instance.DestroyPopupCanvas, false, true, ((!Profile.Instance.dailyMissionClaimed) ? skipPrice : newPrice).ToString(), false);
        }
    }
    public void NewDailyMissionsVideo()
    {
        // Performs the same replacement as ChangeDailyMissions, gated on a successful rewarded
        // video instead of gold.
        UpsightAdManager.Instance.ShowRewardedVideo("videoactivity", success =>
        {
            if (success)
            {
                Objectives.Instance.ResetStates();
                Objectives.Instance.SkipObjective(eObjectiveDifficulty.daily);
                UpdateMissions();

                Profile.Instance.dailyMissionstartTime = SetupManager.ServerTime.Ticks;
                Profile.Instance.dailyMissionClaimed = false;
                SetupManager.Instance.SaveProfile();
            }
        });
    }

    private void ChangeDailyMissions()
    {
        // The price is re-evaluated at confirmation. If the gold spend fails, missions, start time
        // and claim flag are left untouched.
        if (Profile.Instance.SpendGold((!Profile.Instance.dailyMissionClaimed) ? skipPrice : newPrice, true))
        {
            // Resets objective state, then replaces the daily objectives, then redraws from the
            // new missions. After that, a fresh start time is recorded and the claim flag cleared
            // before saving.
            Objectives.Instance.ResetStates();
            Objectives.Instance.SkipObjective(eObjectiveDifficulty.daily);
            UpdateMissions();

            Profile.Instance.dailyMissionstartTime = SetupManager.ServerTime.Ticks;
            Profile.Instance.dailyMissionClaimed = false;
            SetupManager.Instance.SaveProfile();
        }
    }
    public void OpenDaily()
    {
        SoundManager.Play(SfxArrayEnum.Button_01_Cash, -1f);
        // Each reward type adds its own resource and plays its own animation. Fuel has no
        // animation, and the monster ticket logs only an engagement event.
        switch (Profile.Instance.dailyMisssionsReward)
        {
            case DailyMisssionsReward.monsterTicket:
                Profile.Instance.monsterTickets += Profile.Instance.dailyMisssionsRewardCount;
                ShowAnim(4); 
                ActivitiesEvent("eventticket", Profile.Instance.dailyMisssionsRewardCount);
                break;
            case DailyMisssionsReward.Sc:
                Profile.Instance.AddSc(Profile.Instance.dailyMisssionsRewardCount, true);
                blisterSC = true;
                ShowAnim(0);
                ActivitiesEvent("softcash", Profile.Instance.dailyMisssionsRewardCount, true);
                break;
            case DailyMisssionsReward.Hc:
                Profile.Instance.AddGold(Profile.Instance.dailyMisssionsRewardCount, true);
                blisterHC = true;
                ShowAnim(1);
                ActivitiesEvent("gold", Profile.Instance.dailyMisssionsRewardCount, true);
                break;
            case DailyMisssionsReward.fragment:
                Profile.Instance.Fragment += Profile.Instance.dailyMisssionsRewardCount;
                ShowAnim(2);
                ActivitiesEvent("fragment", Profile.Instance.dailyMisssionsRewardCount, true);

                break;
            case DailyMisssionsReward.fuel:
                Profile.Energy.Increse(Profile.Instance.dailyMisssionsRewardCount);
                ActivitiesEvent("fuel", Profile.Instance.dailyMisssionsRewardCount, true);
                break;
            case DailyMisssionsReward.chips:
                Profile.Instance.chips += Profile.Instance.dailyMisssionsRewardCount;
                ShowAnim(3);
                ActivitiesEvent("chips", Profile.Instance.dailyMisssionsRewardCount, true);
                break;
        }
        Open.SetActive(false);
        // The flag is set before the redraw so UpdateMissions switches to the claimed state. The
        // save then persists both the granted reward and the flag.
        Profile.Instance.dailyMissionClaimed = true;
        UpdateMissions();
        SetupManager.Instance.SaveProfile();
    }

    void ShowAnim(int type)
    {
        // The type value selects the animation, which flies from the reward icon toward the
        // header's soft cash icon.
        FloatingNotificationCanvas.Instance.ShowSoftcashAnim(type, rewardHolder.transform.position, CanvasManager.Instance.headerCanvas.ScImage.transform.position, 4);
    }

    void ActivitiesEvent(string type, int amount, bool resource = false)
    {
        // Analytics are skipped when no ad manager instance exists.
        if (UpsightAdManager.Instance != null)
        {
            // For type "gold" and amount 20, this records
            // "engage.daily_activities.claim_reward.gold.20" and, when resource is true,
            // "resource.gold.gained.daily_activities.20".
            UpsightAdManager.Instance.RecordCustomEvent("engage.daily_activities.claim_reward." + type + "." + amount, null);
            if (resource)
                UpsightAdManager.Instance.RecordCustomEvent("resource." + type + ".gained.daily_activities." + amount, null);
        }
    }

    public void Update()
    {
        Profile profile = Profile.Instance;
        // Two-digit fields, so a counter at 5 h 3 m 9 s shows "05:03:09".
        timer.text = profile.dailyCounter.Hour.ToString("00") + ":" + profile.dailyCounter.Minute.ToString("00") + ":" + profile.dailyCounter.Second.ToString("00");
        // In the claimed state, this overwrites the "REWARD" label set by UpdateMissions with a
        // live countdown.
        if (Objectives.Instance.DailyMissionCompleted && Profile.Instance.dailyMissionClaimed)
        {
            RewardTimer.text = "NEW REWARD IN: " + timer.text;
        }
    }

}
