using UnityEngine;

/// <summary>
/// The body renderers of a car, whose materials take the paint job.
/// </summary>
public class CarPaint : MonoBehaviour
{
    public Renderer[] bodyRender;
}
