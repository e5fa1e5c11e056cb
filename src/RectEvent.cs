/*
 * Serializable UnityEvent carrying a RectTransform to its inspector listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class RectEvent : UnityEvent<RectTransform>
{
}
