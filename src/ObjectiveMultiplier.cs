using System;
using UnityEngine;

/// <summary>
/// Target rate ranges per difficulty; daily is a single rate.
/// </summary>
[Serializable]
public struct ObjectiveMultiplier
{
    public Vector2 easy;
    public Vector2 medium;
    public Vector2 hard;
    public float daily;
}
