/*
 * Holds per-level upgrade prices for top speed, turn angle and piston capacity in inspector
 * arrays, reached through a singleton that Awake or a scene search fills. A level past the end of
 * its array returns int.MaxValue; a negative level passes the bound check and throws
 * IndexOutOfRangeException.
 */
using UnityEngine;

public class TuningPrice : MonoBehaviour
{
    private static TuningPrice instance;
    public int[] topSpeed;
    public int[] MaxTurnAngle;
    public int[] MaxPistonCapacity;
    public static TuningPrice Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<TuningPrice>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        // Keeps the first instance; a later component does not replace it.
        if (instance == null)
        {
            instance = this;
        }
    }

    public int GetTopSpeedPriceForLevel(int level)
    {
        if (level < topSpeed.Length)
        {
            return topSpeed[level];
        }
        else
        {
            return int.MaxValue;
        }
    }

    public int GetMaxTurnAnglePriceForLevel(int level)
    {
        if (level < MaxTurnAngle.Length)
        {
            return MaxTurnAngle[level];
        }
        else
        {
            return int.MaxValue;
        }
    }

    public int GetMaxPistonCapacityPriceForLevel(int level)
    {
        if (level < MaxPistonCapacity.Length)
        {
            return MaxPistonCapacity[level];
        }
        else
        {
            return int.MaxValue;
        }
    }
}
