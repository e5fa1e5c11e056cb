using UnityEngine;

/// <summary>
/// Created under the GameController for every race; it has no behaviour of its own.
/// </summary>
public class DailyEventController : MonoBehaviour
{
}
