/*
 * Leaderboard screen that returns to track selection on its back action or on escape. Its escape
 * handler is registered with CanvasManager only while the screen is enabled.
 */
using UnityEngine;

public class LeaderboardCanvas : MonoBehaviour {

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMain);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMain);
    }

    /// <summary>
    /// Records the leaderboard as the last menu, creates track selection before destroying this
    /// canvas, and turns the 3D menu back on.
    /// </summary>
    public void BackToMain() 
    {
        if (CanvasManager.Instance.headerCanvas)
        {
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);
        }
        MainMenuCanvas.lastMenuMode = mainMenuState.leaderboard;
        MainMenuCanvas.menuMode = mainMenuState.tracks;
        CanvasManager.Instance.CreateTrackSelectionCanvas();
        CanvasManager.Instance.DestroyLeaderboardCanvas();
        CanvasManager.Instance.EnableMenu3d(true);
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }
}
