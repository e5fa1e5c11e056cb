using UnityEngine;

public static class TransformExtension
{
    /// <summary>
    /// Moves transform onto target: world position and rotation by default, the local ones with
    /// local. Scale (localScale) only when asked.
    /// </summary>
    public static void SetTransform(this Transform transform, Transform target, bool local = false, bool position = true, bool rotation = true, bool scale = false)
    {
        if (position)
        {
            if (local) transform.localPosition = target.localPosition;
            else transform.position = target.position;
        }
        if (rotation)
        {
            if (local) transform.localRotation = target.localRotation;
            else transform.rotation = target.rotation;
        }
        if (scale)
            transform.localScale = target.localScale;
    }

    /// <summary>
    /// Copies target's world position, rotation and its scale.
    /// </summary>
    public static void CopyTransform(this Transform transform, Transform target)
    {
        transform.SetTransform(target, false, true, true, true);
    }

    /// <summary>
    /// Puts transform at its parent's origin with no rotation; with scale also at scale one.
    /// </summary>
    public static void ResetTransform(this Transform transform, bool scale = true)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        if (scale)
            transform.localScale = Vector3.one;
    }
}
