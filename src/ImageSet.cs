using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward card on the event screen: driver or paint picture, name, tier, rarity frame and the
/// distance that earns it.
/// </summary>
public class ImageSet : MonoBehaviour
{
    public Image driverImage;
    public Image driverRacenumberImage;
    public Image carPaint;
    public Image rarity;
    public Text driverName;
    public Text Tier;
    public Text distanceText;
    public eTuningType Type;
}
