/*
 * On Start, puts a random sprite from Images on this object's Image. A null pick leaves the
 * current sprite, and the int Random.Range excludes the upper bound.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class RandomImage : MonoBehaviour
{
  [SerializeField]
  private Sprite[] Images;

  private Image RandomizedImage;

  private void Start()
  {
    if (RandomizedImage == null)
      RandomizedImage = GetComponent<Image>();

    if (Images.Length > 0)
    {
      Sprite s = Images[Random.Range(0, Images.Length)];
      if (s != null)
        RandomizedImage.sprite = s;
    }
  }

}
