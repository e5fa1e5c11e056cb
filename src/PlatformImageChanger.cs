using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PlatformImageChanger : MonoBehaviour
{
    [SerializeField]
    private Sprite android;
    [SerializeField]
    private Sprite ios;

    /// <summary>
    /// RequireComponent ensures GetComponent finds an Image here.
    /// </summary>
    void Awake()
    {
        Image image = GetComponent<Image>();
#if UNITY_IOS
        image.sprite = ios;
#else
        image.sprite = android;
#endif
    }
}
