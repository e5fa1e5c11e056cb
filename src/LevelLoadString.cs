/*
 * Sets infinite game mode, tears down the header, main menu, 3D menu and debug panel canvases
 * through CanvasManager, then loads the named scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelLoadString : MonoBehaviour
{
	public void LOadLevel(string levelName)
	{
		GameMode.gameMode = eGameMode.eGM_Infinite;
		CanvasManager.Instance.DestroyHeaderCanvas();
		CanvasManager.Instance.DestroyMainMenuCanvas();
		CanvasManager.Instance.DestroyMenu3d();
		CanvasManager.Instance.DestroyDebugPanel();
		SceneManager.LoadScene(levelName);
	}
}
