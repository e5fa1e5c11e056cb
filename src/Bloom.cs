using UnityEngine;

/// <summary>
/// The bloom post effect switch; QualityManager turns it off on weak devices.
/// </summary>
public class Bloom : MonoBehaviour
{
    public static bool EnableBloom = true;
}
