/*
 * Deactivates its game object from Awake, immediately or, when after is positive, after that many
 * seconds.
 */
using UnityEngine;

[System.Serializable]
public class AutoDisable : MonoBehaviour
{
    public float after;

    void Awake()
    {
        if (after > 0)
        {
            Invoke("_disable", after);
        }
        else
        {
            _disable();
        }        
    }

    void _disable()
    {
        gameObject.SetActive(false);
    }


}
