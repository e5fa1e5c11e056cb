/*
 * Applies lateral corrective forces to a separate rigidbody, realBody, whenever this collider
 * touches something, then forwards each collision event to carPhysics. Contacts are remapped from
 * this object's frame onto realBody, and only those moving away from the middle lane get forces.
 */
using UnityEngine;

public class SplineCollider : MonoBehaviour
{
    
    [SerializeField]
    private Rigidbody realBody;
    private Rigidbody rb;

    public CarEngineSound carSound;

    private ParticleSystem sparkFire;
    private float timer = 0;
    private bool crashEnded = false;

    public CarPhysics carPhysics;

    private float middleX;

    private void Start()
    {
        // Takes racingLanes[1] as the middle lane, so GameMode needs at least two lanes by Start.
        middleX = GameMode.Instance.racingLanes[1].position;
        rb = GetComponent<Rigidbody>();
    }

    

    

    void HandleCollision(Collision collision)
    {
        if (null == realBody)
        {
            return;
        }
        // Clean velocity

        float backVelocity = realBody.velocity.x > 0 ? -realBody.velocity.x : 0;
        float dir = Mathf.Sign(realBody.transform.position.x - middleX);
        for (int i = 0; i < collision.contacts.Length; i++)
        {
            ContactPoint contact = collision.contacts[i];
            Vector3 v = contact.point - transform.position;
            Vector3 localContactPos;

            // Dot products with the unit axes give local offsets in world units, unaffected by
            // scale.
            localContactPos.x = Vector3.Dot(v, transform.right);
            localContactPos.y = Vector3.Dot(v, transform.up);
            localContactPos.z = Vector3.Dot(v, transform.forward);
            
            v = realBody.transform.position + realBody.transform.right * localContactPos.x + realBody.transform.up * localContactPos.y + realBody.transform.forward * localContactPos.z;

            Vector3 vp = realBody.GetPointVelocity(v);

            if (vp.x * dir > 0)
            {
                
                // Separation is negative while penetrating, so this pushes toward the middle: mass
                // 1000, separation -0.01, dir 1, fixedDeltaTime 0.02 gives -1000 N.
                backVelocity = contact.separation * dir;
                
                realBody.AddForceAtPosition(Vector3.right * (realBody.mass * backVelocity / Time.fixedDeltaTime * 2), v );

                backVelocity = -vp.x;

                // Removes a tenth of the outward speed per physics step: vp.x 5 gives a velocity
                // change of 0.5.
                realBody.AddForce(Vector3.right * (backVelocity / Time.fixedDeltaTime * realBody.mass * 0.1f));
                

            }
        }

    }

    private void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
        carPhysics.ChildCollisionEnter(collision, rb, transform);
    }

    private void OnCollisionStay(Collision collision)
    {
        HandleCollision(collision);
        carPhysics.ChildCollisionStay(collision, rb, transform);
    }

    private void OnCollisionExit(Collision collision)
    {
        carPhysics.ChildCollisionExit();
    }


    public void SetRealBody(Rigidbody value)
    {
        realBody = value;
    }
}
