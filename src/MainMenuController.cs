/*
 * On Awake, applies the saved graphics quality, falling back to the calculated level. When no
 * SoundManager instance exists, it spawns one from the prefab on the sibling MainMenuComponents.
 */
using UnityEngine;

public class MainMenuController : MonoBehaviour 
{
  private MainMenuComponents components;

  void Awake()
  {
    if(components == null)
    {
      components = GetComponent<MainMenuComponents>();      
    }

    SetQuality();
    LoadPrefabs();
  }

  void SetQuality()
  {
    QualityLevel quality = (QualityLevel)PlayerPrefs.GetInt("GraphicsQuality", 
      ((int)QualityManager.CalculateQualityLevel()));
		QualityManager.SetQuality(quality, true);
  }

  void LoadPrefabs()
  {
    if (SoundManager.Instance == null)
    {
      var sndMnger = Instantiate(components.soundManagerPrefab, Vector3.zero, this.gameObject.transform.rotation);
      sndMnger.name = "SoundManager";
    }


  }
}
