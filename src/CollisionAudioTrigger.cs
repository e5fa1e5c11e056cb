/*
 * Finds a CarEngineSound under its parent at start, and logs when a trigger collider whose object
 * passes the serialized layer mask test enters.
 */
using UnityEngine;
using Spirit604.Extensions;

public class CollisionAudioTrigger : MonoBehaviour
{
    [SerializeField]
    private LayerMask mask;
    CarEngineSound carSound;

    [SerializeField]
    private bool debug;
    // Start is called before the first frame update
    void Start()
    {
        carSound = transform.parent.GetComponentInChildren<CarEngineSound>();
    }
    void OnCollisionEnter( Collision collision )
    {
    }
    void OnTriggerEnter( Collider other )
    {
        if (mask.HasGO(other.gameObject))
        {
            Debug.Log("Trig");
            Vector3 hit = other.ClosestPoint(other.transform.position);
        }
    }
}
