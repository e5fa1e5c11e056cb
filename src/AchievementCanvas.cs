/*
 * Builds the achievements screen. Each enable clears blisterHC, sorts the shared achievements
 * array in place by State, and instantiates one AchiCard per achievement. BackToMain is registered
 * as the escape handler while the canvas is enabled. It swaps back to the main menu canvas and
 * runs the gold blister check only if a card claimed gold during this visit.
 */
using System;
using UnityEngine;

public class AchievementCanvas : MonoBehaviour
{
    [SerializeField]
    private GameObject achievementCard;
    [SerializeField]
    private Transform achiHolder;

    public static bool blisterHC = false;

    private void OnEnable()
    {
        blisterHC = false;
        CanvasManager.Instance.escapeDelegates.Add(BackToMain);

        // Array.Sort is not stable, so achievements with equal State may change relative order
        // between visits.
        Array.Sort(SocialManager.Instance.achievements, delegate (Achievement x, Achievement y)
        {
            return x.State.CompareTo(y.State);
        });

        foreach (Achievement ach in SocialManager.Instance.achievements)
        {
            GameObject go = Instantiate(achievementCard, achiHolder);
            AchiCard achiCard = go.GetComponent<AchiCard>();
            achiCard.thisAchievement = ach;
        }
    }

    private void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMain);
    }

    public void BackToMain()
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }
        MainMenuCanvas.menuMode = mainMenuState.main;
        CanvasManager.Instance.CreateMainMenuCanvas();
        CanvasManager.Instance.DestroyAchievementCanvas();

        // Cards set this flag in CollectReward.
        if (blisterHC)
        {
            Profile.Instance.CheckBlisterForGold();
        }
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }
}
