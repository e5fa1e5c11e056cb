/*
 * Deactivates its object on each enable when the profile's noAds flag is set.
 */
using UnityEngine;

public class noadsitemhide : MonoBehaviour 
{
  void OnEnable()
  {
    gameObject.SetActive(!Profile.Instance.noAds);
  }

}
