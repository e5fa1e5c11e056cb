using System;
using UnityEngine;

/// <summary>
/// A clip with pitch and volume ranges; each read of randomPitch or randomVolume draws a new value.
/// </summary>
[Serializable]
public class RandomSound
{
    public AudioClip clip;
    public Vector2 pitch = new Vector2(1, 1);
    public Vector2 volume = new Vector2(1, 1);

    public float randomPitch { get { return pitch.RandomVec(); } }
    public float randomVolume { get { return volume.RandomVec(); } }
}
