/*
 * Shows mission-completed and achievement-unlocked banners one at a time from two queues, and
 * flies currency icons across the screen. Adding to either queue starts a display coroutine only
 * when neither is running. Each run fills the banner from the head of its queue after 0.5 s and
 * keeps it for 5 s. It then continues with its own queue if items remain, otherwise with the other
 * queue. The two running flags keep the banners from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FloatingNotificationCanvas : MonoBehaviour
{
    [SerializeField]
    private GameObject missionCompalted;

    [SerializeField]
    private GameObject achievementUnlocked;

    [SerializeField]
    private Text missionCompaltedText;

    [SerializeField]
    private Text missionCompaltedTitle;

    [SerializeField]
    private Image titleBackground;

    [SerializeField]
    private Color[] titleColors;

    [SerializeField]
    private Text achievementUnlockedText;

    [SerializeField]
    private Image achievementBadge;

    [SerializeField]
    private GameObject blocker;

    /// <summary>
    /// Both queues are consumed from index 0, so each kind shows in arrival order.
    /// </summary>
    private List<Objective> missions = new List<Objective>();
    private List<Achievement> achiUnlockedList = new List<Achievement>();

    /// <summary>
    /// Stays set for a whole display cycle, including the first half-second, so calls during that
    /// time only enqueue.
    /// </summary>
    private bool missionRunning = false;
    private bool achiCoroutineRunning = false;

    /// <summary>
    /// Set by the first canvas to run Awake; later canvases leave it, so Instance keeps pointing at
    /// the first one.
    /// </summary>
    private static FloatingNotificationCanvas instance;

    /// <summary>
    /// Templates indexed by ShowSoftcashAnim's type; each clone is created under its template's
    /// parent.
    /// </summary>
    [SerializeField] private GameObject[] currenciesArray;

    public GameObject MissionComplated
    {
        get
        {
            return missionCompalted;
        }
    }
    public GameObject AchievementUnlocked
    {
        get
        {
            return achievementUnlocked;
        }
    }
    public Text MissionCompaltedText
    {
        get
        {
            return missionCompaltedText;
        }
    }
    public Text MissionCompaltedTitle
    {
        get
        {
            return missionCompaltedTitle;
        }
    }
    public Text AchievementUnlockedText
    {
        get
        {
            return achievementUnlockedText;
        }
    }
    public Image AchievementBadgeImage
    {
        get
        {
            return achievementBadge;
        }
    }
    public static FloatingNotificationCanvas Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Enqueues the mission and starts a display if none is running. Non-daily missions also
    /// advance three achievement steps by 1 at once, whenever their banner appears.
    /// </summary>
    public void ShowMissionComplated(Objective mission)
    {
        missions.Add(mission);
        if (!missionRunning && !achiCoroutineRunning)
        {
            StartCoroutine(ShowMission());
        }
        if (mission.difficulty != eObjectiveDifficulty.daily)
        {
            SocialManager.Instance.AchievementSetActualStep("Keep 'em Coming!", 1);
            SocialManager.Instance.AchievementSetActualStep("Nothing New Under The Sun", 1);
            SocialManager.Instance.AchievementSetActualStep("Mission Complete", 1);
        }
    }

    /// <summary>
    /// Hides the banner first so a chained run shows it fresh. Waits use scaled time, so a zero
    /// timeScale holds the queue. Daily activities use titleColors[0] and the activities title;
    /// other missions use titleColors[1] and the mission title.
    /// </summary>
    IEnumerator ShowMission()
    {
        missionRunning = true;

        MissionComplated.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        if (instance)
        {
            titleBackground.color = missions[0].difficulty == eObjectiveDifficulty.daily ? titleColors[0] : titleColors[1];
            missionCompaltedText.text = missions[0].GetDescription();
            missionCompaltedTitle.text = Localization.GetString(missions[0].difficulty == eObjectiveDifficulty.daily ? "FloatingNotif::Activities" : "FloatingNotif::Mission");
            missions.RemoveAt(0);
            MissionComplated.SetActive(true);
        }

        yield return new WaitForSeconds(5);

        if (instance)
        {
            MissionComplated.SetActive(false);
            // Cleared before chaining; the next coroutine sets it again on its first step.
            missionRunning = false;
            if (missions.Count > 0)
            {
                StartCoroutine(ShowMission());
            }
            else if (achiUnlockedList.Count > 0)
            {
                StartCoroutine(ShowAchievemnetUnlocked());
            }
        }
    }

    /// <summary>
    /// Same queuing as ShowMissionComplated, using the achievement queue.
    /// </summary>
    public void ShowAchiCompleted(Achievement achi)
    {
        achiUnlockedList.Add(achi);
        if (!achiCoroutineRunning && !missionRunning)
        {
            StartCoroutine(ShowAchievemnetUnlocked());
        }
    }

    /// <summary>
    /// Mirrors ShowMission for achievements, showing the head item's name and badge. Afterwards,
    /// waiting achievements take priority over waiting missions.
    /// </summary>
    IEnumerator ShowAchievemnetUnlocked()
    {
        achiCoroutineRunning = true;

        AchievementUnlocked.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        if (instance)
        {
            AchievementUnlockedText.text = achiUnlockedList[0].Name;
            AchievementBadgeImage.sprite = achiUnlockedList[0].badge;
            achiUnlockedList.RemoveAt(0);
            AchievementUnlocked.SetActive(true);
        }

        yield return new WaitForSeconds(5);

        if (instance)
        {
            AchievementUnlocked.SetActive(false);
            achiCoroutineRunning = false;
            if (achiUnlockedList.Count > 0)
            {
                StartCoroutine(ShowAchievemnetUnlocked());
            }
            else if (missions.Count > 0)
            {
                StartCoroutine(ShowMission());
            }
        }
    }

    /// <summary>
    /// Clamps howMany to 0 to 4, so 10 plays four icons and -1 plays none.
    /// </summary>
    public void ShowSoftcashAnim(int type, Vector3 startPos, Vector3 endPos, int howMany = 4)
    {
        howMany = Mathf.Clamp(howMany, 0, 4);
        StartCoroutine(GainAnim(type, startPos, endPos, howMany));
    }

    /// <summary>
    /// Starts one icon every 0.1 s of scaled time; each icon moves in its own coroutine.
    /// </summary>
    IEnumerator GainAnim(int type, Vector3 startPos, Vector3 endPos, int howMany)
    {
        for (int i = 0; i < howMany; i++)
        {
            StartCoroutine(IndividualAnim(type, startPos, endPos));
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Moves a clone from startPos to endPos while scaling it from 1.2 to 0.5. Time advances on
    /// unscaled delta times a factor that grows by 0.1 each frame, so the icon speeds up and
    /// arrives in fewer frames than a steady 2 s run would take.
    /// </summary>
    IEnumerator IndividualAnim(int type, Vector3 startPos, Vector3 endPos)
    {
        GameObject currency = Instantiate(currenciesArray[type], currenciesArray[type].transform.parent);

        float x = 0f;
        float y = 0f;
        float scale = 0f;

        float timer = 0.0f;
        float duration = 2f;

        float t = 0.0f;
        float multiply = 1f;

        currency.transform.position = startPos;

        currency.SetActive(true);

        while (timer < duration)
        {
            multiply = multiply + 0.1f;
            timer += Time.unscaledDeltaTime * multiply;

            t = timer / duration;

            x = Mathf.Lerp(startPos.x, endPos.x, t);
            y = Mathf.Lerp(startPos.y, endPos.y, t);
            scale = Mathf.Lerp(1.2f, 0.5f, t);

            // z is always 1, whatever the z of startPos and endPos.
            currency.transform.position = new Vector3(x, y, 1);
            currency.transform.localScale = new Vector3(scale, scale, 1);
            yield return null;
        }
        // Lerp clamps t, so even if the last frame overshoots duration the icon finishes exactly
        // on endPos before it is destroyed.
        currency.SetActive(false);
        Destroy(currency);
        yield break;
    }

    /// <summary>
    /// Shows or hides the blocker; called with no argument, it hides it.
    /// </summary>
    public void SetBlocker(bool block = false)
    {
        blocker.SetActive(block);
    }
}
