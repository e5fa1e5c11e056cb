using UnityEngine;

/// <summary>
/// The frame counter that SetupManager enables; nothing reads a count from it.
/// </summary>
public class FPSCounter : MonoBehaviour
{
}
