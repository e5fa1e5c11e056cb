using UnityEngine;

/// <summary>
/// The player car prefabs, one per TeamCarsType in enum order.
/// </summary>
public class CarClasses : MonoBehaviour
{
    public static CarClasses Instance;

    public GameObject[] carPrefabs;

    void Awake()
    {
        Instance = this;
    }
}
