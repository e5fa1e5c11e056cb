/*
 * Pause toggle: the current game state is saved in stateBefore, and the game is frozen by setting
 * the time scale to zero.
 */
using UnityEngine;

public class GameLogic : MonoBehaviour
{

    public static void PauseOrResumeButtonClicked()
    {
        SoundManager.PlayButtonTapSound();

        if (GameMode.Instance.state != GameMode.eState.pause)
        {
            stateBefore = GameMode.Instance.state;
            GameMode.Instance.state = GameMode.eState.pause;
            Time.timeScale = 0;
        }else
        {
            // Resuming restores the saved state and sets the time scale to 1, whatever it was
            // before pausing.
            GameMode.Instance.state = stateBefore;
            Time.timeScale = 1;
        }
    }

    public static GameMode.eState stateBefore;


}
