/*
 * While the screen is enabled, escape runs BackToMain, which sets the main menu mode, creates the
 * main menu canvas and destroys this one.
 */
using UnityEngine;

/// <summary>
/// The daily activities screen (mainMenuState.activities) that holds the DailyMissionWidget.
/// </summary>
public class DailyMissionCanvas : MonoBehaviour
{
    private void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMain);
    }

    private void OnDisable()
    {
        // Removing the handler on disable keeps it from staying in CanvasManager's shared escape
        // list after this canvas is gone.
        CanvasManager.Instance.escapeDelegates.Remove(BackToMain);
    }

    public void BackToMain()
    {
        MainMenuCanvas.menuMode = mainMenuState.main;
        CanvasManager.Instance.CreateMainMenuCanvas();
        CanvasManager.Instance.DestroyDailyMissionCanvas();
    }
}
