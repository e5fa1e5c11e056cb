using UnityEngine;

/// <summary>
/// Placement of the pit entrance arrow signs: XYZOffset x and y put a sign beside the pit lane, z
/// is the spacing between signs along the track.
/// </summary>
public class PitSignsAdjust : MonoBehaviour
{
    public Vector3 XYZOffset;
    public int arrowCount;
}
