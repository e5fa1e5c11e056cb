/*
 * SpawnManager.Closing reads only the first opponent's range: lane 0 gets maxSpeed, the last lane
 * minSpeed.
 */
using UnityEngine;

public class TrafficCarParams : MonoBehaviour
{
    public float minSpeed;
    public float maxSpeed;
}
