using UnityEngine;

/// <summary>
/// Marks a camera that the screenshot tool may take as the one it moves about.
/// </summary>
public class TVCamera : MonoBehaviour
{
}
