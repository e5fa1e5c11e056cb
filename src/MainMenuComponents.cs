/*
 * Singleton holding main-menu references such as the SoundManager prefab. Instance falls back to a
 * scene search when unset, OnDestroy clears it and Start begins the menu music.
 */
using UnityEngine;

public class MainMenuComponents : MonoBehaviour 
{
  public SoundManager soundManagerPrefab;

  private static MainMenuComponents instance;
  public static MainMenuComponents Instance
  {
    get
    {
      if (instance == null)
      {
        instance = FindObjectOfType<MainMenuComponents>();
      }

      return instance;
    }

    set
    {
      instance = value;
    }
  }

  void Awake()
  {
    if (instance == null)
    {
      instance = this;
    }
  }

	public void OnDestroy()
	{
		instance = null;
	}

  void Start()
  {
    MusicManager.Instance.PlayMusic(MusicManager.MusicType.menu);
  }
}
