/*
 * Hides its object once time seconds have passed since it was last enabled, using an attached
 * particle system's duration instead when Start finds one.
 */
using UnityEngine;

public class ParticleEffectDaectivesTheObject : MonoBehaviour
{
    private float startTime;
    public float time = 5.0f;

    public void Start()
    {
        var p = GetComponent<ParticleSystem>();

        if ( p != null )
        {
            time = p.duration;
        }
    }

    public void OnEnable()
    {
        startTime = Time.time;
    }

    void Update()
    {
        if ( startTime + time < Time.time )
        {
            gameObject.SetActive(false);
        }
    }
}
