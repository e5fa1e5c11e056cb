using UnityEngine;

/// <summary>
/// The tuning component of the selected player car (Profile.selectedPlayerCarTuning); it holds no
/// values of its own.
/// </summary>
public class PlayerCarTuning : MonoBehaviour
{
}
