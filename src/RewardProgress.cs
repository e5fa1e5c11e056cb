/*
 * HUD panel shown only in event mode. Each frame it takes the race distance, finds the first
 * daily-reward threshold at or above it, and shows that reward's image, name and distance. When
 * the target reward changes, RewardProgressAnim plays the previous reward. Past the last threshold
 * the panel hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardProgress : MonoBehaviour
{
  [SerializeField()]
  private GameObject enabler;

  [SerializeField()]
  private Image driverImage, carpaintImage;
  [SerializeField()]
  private Text targetName;
  [SerializeField()]
  private Text targetDistance;

  [SerializeField()]
  private RewardProgressAnim anim;

  private BaseTuning rewardTuning;

  public void Start()
  {
    if (GameMode.gameMode == eGameMode.eGM_Event)
    {
      UpdateProgress(0);
    }
    else
    {
      gameObject.SetActive(false);
    }
  }

  void UpdateProgress(float value)
  {
    // enabler toggles only when distance changes between zero and positive. On appearing in event
    // mode while Profile.Instance.tutorials[15] is false, the HUD's event tutorial is shown.
    if (enabler.activeSelf != value > 0)
    {
      enabler.SetActive(value > 0);
      if (enabler.activeSelf && !Profile.Instance.tutorials[15] && GameMode.gameMode == eGameMode.eGM_Event)
      {
        CanvasManager.Instance.HudCanvas.GetComponent<TutorialHider>().ShowEvent();
      }
    }

    SponsorEvent sponsorEvent = SponsoredEventManager.Instance.CurrentEvent;
    if (sponsorEvent != null && sponsorEvent.RunningEventData != null)
    {
      RunningEventData data = sponsorEvent.RunningEventData;

      float reachedKey = 0;
      // Takes the first key in enumeration order that is at least value. With keys 500 and 1000 in
      // that order and distance 600, the target is 1000.
      foreach (var item in data.DailyRewards)
      {
        if (value <= item.Key)
        {
          reachedKey = item.Key;
          break;
        }
      }

      if (reachedKey != 0)
      {
        BaseTuning reward = data.DailyRewards[reachedKey];
        if (reward != rewardTuning)
        {
          // Called before rewardTuning is replaced, so the animation shows the reward just passed.
          // On the first change that reward is null and StartAnim does nothing.
          anim.StartAnim(rewardTuning);

          rewardTuning = reward;
          bool isPilot = reward.Type == eTuningType.Pilot;

          if (isPilot)
            driverImage.sprite = (reward as DriverTuning).DriverImage;
          else
            carpaintImage.sprite = (reward as PaintjobTuning).PaintJobImage;

          driverImage.gameObject.SetActive(isPilot);
          carpaintImage.gameObject.SetActive(!isPilot);

          targetName.text = reward.NameID;
          targetDistance.text = reachedKey.ToString("N0");
        }
      }
      else
      {
        gameObject.SetActive(false);
      }
    }
  }

  void Update()
  {
    UpdateProgress(GameMode.Instance.raceStats.YardDistance);
  }
}
