using UnityEngine;

/// <summary>
/// The menu lighting. SetDay turns the sun to a time of day from 0 to 1 (0.25 sunrise, 0.5 noon,
/// 0.75 sunset); CubeMap is the sky object.
/// </summary>
public class DayNIght : MonoBehaviour
{
    public static DayNIght Instance;

    public GameObject CubeMap;
    [SerializeField]
    private Transform sun;

    void Awake()
    {
        Instance = this;
    }

    public void SetDay(float time)
    {
        sun.localRotation = Quaternion.Euler(time * 360f - 90f, 0f, 0f);
    }
}
