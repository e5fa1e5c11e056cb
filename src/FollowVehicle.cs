/*
 * Keeps this particle effect at a fixed offset from a target transform and stops it once the
 * tracked rigidbody's speed drops below 1. Follow must be called first; until then rb is null and
 * Update does nothing.
 */
using UnityEngine;

public class FollowVehicle : callbackOnDestroy {
    public bool playerCar;
    Transform tr;

    Rigidbody rb;
    Transform rbTr;
    Vector3 lp;
    bool onlyInZ;

    public void Follow(Rigidbody rb, Vector3 lp, Transform target, bool onlyInZ, bool player = false)
    {
        playerCar = player;
        this.tr = transform;
        this.rb = rb;
        this.rbTr = target;
        this.lp = lp;
        this.onlyInZ = onlyInZ;
        // In onlyInZ mode p is fixed here, and Update moves only its z with the target.
        p = this.rbTr.position + this.rbTr.rotation * lp.normalized;
    }

    Vector3 p;
    // Update is called once per frame
    void Update() {
        if (rb == null) return;

        if (onlyInZ)
        {
            p.z = rbTr.position.z;
            tr.position = p;
        }
        else { 
            // Because lp is normalized, the offset is always one unit along lp's direction in the
            // target's frame, whatever lp's length.
            tr.position = rbTr.position + rbTr.rotation * lp.normalized;
        }

        if (rb.velocity.sqrMagnitude < 1)
            Stop();
    }

    public void Stop() {
        GetComponent<ParticleSystem>().Stop(true);
        this.playerCar = false;
    }
}
