using UnityEngine;

public static class VectorExtension
{
    /// <summary>
    /// A random value between x and y.
    /// </summary>
    public static float RandomVec(this Vector2 range)
    {
        return Random.Range(range.x, range.y);
    }

    /// <summary>
    /// Maps value from the from range onto the to range; with clamp the result stays inside to.
    /// An empty from range maps to to.x.
    /// </summary>
    public static float RemapValue(float value, Vector2 from, Vector2 to, bool clamp)
    {
        float t = from.y == from.x ? 0f : (value - from.x) / (from.y - from.x);
        if (clamp)
            t = Mathf.Clamp01(t);
        return to.x + (to.y - to.x) * t;
    }
}
