using System;
using UnityEngine;

/// <summary>
/// Clips to pick from; with randomize, pitch and volume are drawn from their ranges on each read.
/// </summary>
[Serializable]
public class sfxContainer
{
    public AudioClip[] clips;
    public bool randomize;
    public Vector2 pitch = new Vector2(1, 1);
    public Vector2 volume = new Vector2(1, 1);

    public float randomPitch { get { return pitch.RandomVec(); } }
    public float randomVolume { get { return volume.RandomVec(); } }
}
