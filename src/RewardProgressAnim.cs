/*
 * Pop-up copy of a reward's driver or paint image and name. StartAnim fills and activates it for a
 * non-null tuning, and OnAnimationEnd deactivates it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardProgressAnim : MonoBehaviour 
{  
  [SerializeField()]
  private Image driverImage, carpaintImage;
  [SerializeField()]
  private Text targetName;
  [SerializeField()]
  private Text targetDistance;

  public void StartAnim(BaseTuning tuning)
  {
    if (tuning != null)
    {
      bool isPilot = tuning.Type == eTuningType.Pilot;

      if (isPilot)
        driverImage.sprite = (tuning as DriverTuning).DriverImage;
      else
        carpaintImage.sprite = (tuning as PaintjobTuning).PaintJobImage;

      driverImage.gameObject.SetActive(isPilot);
      carpaintImage.gameObject.SetActive(!isPilot);

      targetName.text = tuning.NameID;            

      gameObject.SetActive(true);      
    }
  }

  public void OnAnimationEnd()
  {    
    gameObject.SetActive(false);
  }
}
