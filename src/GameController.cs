/*
 * Startup for a game scene: on Awake it applies the saved or computed graphics quality, then
 * instantiates the game logic, daily event controller and UI render texture under its own
 * transform. A SoundManager is created, unparented, only when none exists yet.
 */
using UnityEngine;

public class GameController : MonoBehaviour {
    public GameComponents components;

    // Use this for initialization
    void Awake()
    {
        if (components == null)
        {
            components = GetComponent<GameComponents>();
        }

        SetQuality();
        LoadPrefabs();
    }

    void SetQuality()
    {
        // With no saved GraphicsQuality setting, the level computed by QualityManager is used.
        QualityLevel quality = (QualityLevel)PlayerPrefs.GetInt("GraphicsQuality", (int)QualityManager.CalculateQualityLevel());
        QualityManager.SetQuality(quality, false);
    }
    void LoadPrefabs()
    {
        // Spawned at the world origin with this object's rotation, then parented here so it goes
        // with the controller.
        GameMode mode = Instantiate(components.gameLogicPrefab, Vector3.zero, gameObject.transform.rotation);
        mode.transform.parent = gameObject.transform;
        mode.name = "GameLogic";

        if(SoundManager.Instance == null)    {
            SoundManager soundManager = Instantiate(components.soundManagerPrefab, Vector3.zero, gameObject.transform.rotation);
            soundManager.name = "SoundManager";
        }
      

        DailyEventController dailyEventController = Instantiate(components.dailyEventControllerPrefab, Vector3.zero, gameObject.transform.rotation);
        dailyEventController.transform.parent = gameObject.transform;

        UIRenderTexture textureUI = Instantiate(components.uIRenderTexturePrefab, gameObject.transform);
        textureUI.name = "UIRenderTexture";

        Logger.Log("Game Controller sikeresen betöltötte a prefabokat.");
    }

}
