using UnityEngine;

/// <summary>
/// The card game screen (mainMenuState.game), which CanvasManager creates and destroys. A header
/// button that could leave it hands its own handler over as an ExitCallback.
/// </summary>
public class CardGame : MonoBehaviour
{
    public delegate void ExitCallback();

    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMenu);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
    }

    public void BackToMenu()
    {
        MainMenuCanvas.menuMode = mainMenuState.main;
        CanvasManager.Instance.DestroyCardGameCanvas();
        CanvasManager.Instance.CreateMainMenuCanvas();
    }
}
