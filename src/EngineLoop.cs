using System;
using UnityEngine;

/// <summary>
/// One engine sound loop: the RPM range it covers, mapped onto its pitch and volume ranges. clipOn
/// plays under load, clipOff otherwise.
/// </summary>
[Serializable]
public class EngineLoop
{
    public AudioClip clipOn;
    public AudioClip clipOff;
    public Vector2 RPMRange;
    public Vector2 pitchRange = new Vector2(1, 1);
    public Vector2 volumeRange = new Vector2(1, 1);
}
