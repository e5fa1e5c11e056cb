/*
 * Schedules the pit entrance by lap along the track spline built by SplineCreator. Start hides the
 * entrance checkpoint and builds an inactive capsule trigger. The first Update places arrow signs
 * along the stretch ending at the entrance and caches checkpoint TFs. On each in-game frame it
 * then compares nextPitActivation with GameMode's lap. On that lap the entrance, signs and trigger
 * are switched on; once the lap count passes it, they are switched off and the next pit lap is
 * recomputed from the fuel consumption calculation.
 */
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;

public class SplineModePIT : MonoBehaviour
{

    public PitTrigger firstCheckpoint;
    public PitTrigger lastCheckpioint;
    /// <summary>
    /// stop position of the car 
    /// </summary>
    public Transform stopPoint;
    public static float allPitTime = 10;
    public static float pitTime= 7f;
    public static float driveInTime = 1f;
    public static float driveOutTime= 1.8f;
    public static float pitTimer;
    public static float fillingTimer;
    public static SplineModePIT Instance;
    public float firstCheckpointTF;
    public float lastCheckpiointTF;
    [HideInInspector]
    public CurvySpline pitspline;

    public int pitAllowedIncrement;
    /// <summary>
    /// Lap on which the entrance opens. It starts at 0, so lap 1 triggers a recalculation rather
    /// than an activation.
    /// </summary>
    int nextPitActivation;
    public bool debugPit;
    [SerializeField]
    private Transform arrowSignPrefab;
    private int arrowCount;
    private Vector3 XYZOffset;
    private PitSignsAdjust pitSignsAdjust;
    bool pitSignsFinished;
    private GameObject pitSignsParent;
    /// <summary>
    /// Length of the capsule trigger along z and of the stretch the arrow signs are spread over;
    /// the literal 75 used for positioning is half of this default 150.
    /// </summary>
    private float pitTriggerLength = 150;
    GameObject physicalPiTrigger;
    CapsuleCollider physicalPiTriggerColl;
    /// <summary>
    /// Half the entrance capsule's height scaled by its y scale, set in Start; added to the
    /// entrance's spline distance it gives the entrance's far end.
    /// </summary>
    float entranceTriggerEnd;
    List<Transform> arrows = new List<Transform>();
    /// <summary>
    /// Count of pit-lap recalculations so far, passed to the consumption calculation before being
    /// incremented.
    /// </summary>
    int pit;
    bool init;

    private void Awake()
    {
        Instance = this;
    }

    public float GetPitTriggerLength()
    {
        return pitTriggerLength;
    }

    /// <summary>
    /// calculate the length from the entrance checkpoint to to last pit checkpoint
    /// </summary>
    /// <returns></returns>
    public float GetPitLength()
    {
        float startTF = SplineCreator.Instance.spline.GetNearestPointTF(firstCheckpoint.transform.position);
        float stopTF = SplineCreator.Instance.spline.GetNearestPointTF(lastCheckpioint.transform.position);
        // The track spline is closed, so when the end TF lies before the start it is lifted by one
        // lap. For example, start 0.9 and stop 0.1 give a span of 0.2, which TFToDistance converts
        // as if measured from TF 0.
        if (startTF > stopTF) { stopTF += 1; }
        stopTF -= startTF;
        return SplineCreator.Instance.spline.TFToDistance(stopTF);

    }

    /// <summary>
    /// calculate the length from the finish line to the last pit checkpoint
    /// </summary>
    /// <returns></returns>
    public float GetPitFinishDiff()
    {
        float startTF = SplineCreator.Instance.spline.GetNearestPointTF(SplineCreator.Instance.finishLinePosition.position);
        float stopTF = SplineCreator.Instance.spline.GetNearestPointTF(lastCheckpioint.transform.position);

        // Same wrap as GetPitLength, measured forward from the finish line to the last checkpoint.
        if (startTF > stopTF) { stopTF += 1; }
        stopTF -= startTF;
        return SplineCreator.Instance.spline.TFToDistance(stopTF);


    }

    /// <summary>
    /// calculate length from the pit entrance up to the finish line
    /// </summary>
    /// <returns></returns>
    public float GetPitEnterFinishDiff()
    {
        float stopTF = SplineCreator.Instance.spline.GetNearestPointTF(SplineCreator.Instance.finishLinePosition.position);
        float startTF = SplineCreator.Instance.spline.GetNearestPointTF(firstCheckpoint.transform.position);

        // Here the finish line is the end point, so the wrap applies when the entrance's TF lies
        // after it.
        if (startTF > stopTF) { stopTF += 1; }
        stopTF -= startTF;
        return SplineCreator.Instance.spline.TFToDistance(stopTF);


    }
    /// <summary>
    /// adjusting the pit signs
    /// </summary>
    private void CreatePitSigns()
    {
        firstCheckpointTF = SplineCreator.Instance.spline.GetNearestPointTF(firstCheckpoint.transform.position);
        // Start of the sign stretch: the entrance's far end minus the trigger height, so the
        // stretch is one trigger length long and ends at the entrance.
        float tempend = SplineCreator.Instance.spline.TFToDistance(firstCheckpointTF) + entranceTriggerEnd - physicalPiTriggerColl.height;
        firstCheckpoint.GetComponent<Collider>().enabled = false;

        lastCheckpioint.SetExit(true);
        pitspline = SplineCreator.Instance.pitSpline;
        if (pitspline)
        {
            pitspline.gameObject.SetActive(true);
        }


        pitSignsFinished = false;
        // Saved so the lane offset added next applies only during this placement; without the
        // restore, each call would add it again.
        float tempshift = XYZOffset.x;
        XYZOffset.x = XYZOffset.x + GameMode.Instance.allLanes[0].position; // for the arrow positions
        // For example, length 150 with spacing 40 gives 3.75, truncated to 3, so the spacing
        // becomes 50.
        XYZOffset.z = pitTriggerLength / ((int)(pitTriggerLength / XYZOffset.z)); // spread the signs evenly over the whole trigger length
        if (arrowSignPrefab != null)
        {
            pitSignsParent = new GameObject("pitSignsParent");
            pitSignsParent.transform.parent = transform;
            pitSignsParent.SetActive(false); // because it should not be active yet

            float tempend2 = tempend;
            int i = 0;
            // Places one sign per spacing step while a full step remains in the stretch; with
            // spacing 50 over 150 that gives signs at 0, 50 and 100 from the start.
            while (tempend2 <= ((physicalPiTriggerColl.height + tempend) - XYZOffset.z))
            {
                Transform arrow = Instantiate(arrowSignPrefab, pitSignsParent.transform);
                arrows.Add(arrow);
                SetPitSign(arrow, tempend2);
                tempend2 += XYZOffset.z;
                i++;
            }
        }
        XYZOffset.x = tempshift; // for the future entrances 
        pitSignsFinished = true;

    }

    /// <summary>
    /// Re-places the arrows that CreatePitSigns instantiated and reuses the spacing it already
    /// evened out, so this must run after that method.
    /// </summary>
    private void UpdatePitSigns()
    {
        firstCheckpointTF = SplineCreator.Instance.spline.GetNearestPointTF(firstCheckpoint.transform.position);
        float tempend = SplineCreator.Instance.spline.TFToDistance(firstCheckpointTF) + entranceTriggerEnd - physicalPiTriggerColl.height;
        firstCheckpoint.GetComponent<Collider>().enabled = false;

        lastCheckpioint.SetExit(true);
        pitspline = SplineCreator.Instance.pitSpline;
        if (pitspline)
        {
            pitspline.gameObject.SetActive(true);
        }

        pitSignsFinished = false;
        float tempshift = XYZOffset.x;
        XYZOffset.x = XYZOffset.x + GameMode.Instance.allLanes[0].position; // for the arrow positions
        if (arrowSignPrefab != null)
        {
            float tempend2 = tempend;
            for (int i = 0; i < arrows.Count; i++)
            {
                SetPitSign(arrows[i], tempend2);
                tempend2 += XYZOffset.z;
            }
        }
        XYZOffset.x = tempshift; // for the future entrances 
        pitSignsFinished = true;

    }



    // Use this for initialization
    void Start()
    {
        debugPit = false;
        firstCheckpoint.SetEntrance(true);
        if (firstCheckpoint.gameObject.GetComponent<Renderer>())
        {
            firstCheckpoint.gameObject.GetComponent<Renderer>().enabled = false;
        }
        // The capsule height is in local units, so the y scale converts it; half of it is the
        // distance from the checkpoint's centre to its end.
        entranceTriggerEnd = firstCheckpoint.GetComponent<CapsuleCollider>().height * firstCheckpoint.transform.localScale.y * 0.5f;

        // setup physical trigger for the pit entrance
        physicalPiTrigger = new GameObject("physicalPitTrigger");
        // Sized and oriented here, but the trigger stays inactive and unpositioned until a pit lap
        // begins in Update.
        physicalPiTriggerColl = physicalPiTrigger.AddComponent<CapsuleCollider>();
        physicalPiTriggerColl.height = pitTriggerLength;
        physicalPiTriggerColl.radius = 3;
        physicalPiTriggerColl.direction = 2; // z 
        physicalPiTriggerColl.isTrigger = true;
        physicalPiTrigger.SetActive(false);
        physicalPiTrigger.layer = LayerMask.NameToLayer("PitTrigger");
        physicalPiTrigger.AddComponent<PitTrigger>().SetEntrance(true);


        // Update reads this inactive state to know the entrance has not yet been opened on the pit
        // lap.
        firstCheckpoint.gameObject.SetActive(false);


        CameraManager.Instance.CreatePitCameras(stopPoint);
        CameraManager.Instance.CreateDriveInPitCameras();
        CameraManager.Instance.CreatedriveOutPitCameras(stopPoint);

        // CreatePitSigns, run on the first Update, depends on these values; arrowSignPrefab must
        // carry a PitSignsAdjust component.
        pitSignsAdjust = arrowSignPrefab.GetComponent<PitSignsAdjust>();
        arrowCount = pitSignsAdjust.arrowCount;
        XYZOffset = pitSignsAdjust.XYZOffset;



    }
    /// <summary>
    /// places the sign at it's real position 
    /// </summary>
    /// <param name="arrow"></param>
    /// <param name="distance"></param>
    private void SetPitSign(Transform arrow, float distance)
    {

        // Track distance is turned into TF so the sign sits on the spline and takes its
        // orientation.
        float distanceTF = SplineCreator.Instance.spline.DistanceToTF(distance);
        arrow.position = SplineCreator.Instance.spline.InterpolateFast(distanceTF);
        Vector3 eulAngles = SplineCreator.Instance.spline.GetOrientationFast(distanceTF).eulerAngles;
        arrow.rotation = Quaternion.Euler(eulAngles);
        // X and y are applied in the arrow's own axes, moving it sideways and up; z is left out
        // because the distance already sets the spacing.
        Vector3 offset = arrow.transform.TransformVector(new Vector3(XYZOffset.x, XYZOffset.y, 0));
        arrow.position = arrow.position + offset;
    }
    void Update()
    {
        // Deferred to the first frame so that Start has already built the trigger collider and
        // read XYZOffset, both of which CreatePitSigns uses.
        if (!init)
        { CreatePitSigns();

            // make the collider smaller
            firstCheckpointTF = SplineCreator.Instance.spline.GetNearestPointTF(firstCheckpoint.transform.position);
            float tempend = SplineCreator.Instance.spline.TFToDistance(firstCheckpointTF) + entranceTriggerEnd;
            // Moves the cached TF back by half the trigger height from the entrance's far end, to
            // the centre of a trigger-length stretch ending there.
            firstCheckpointTF = SplineCreator.Instance.spline.DistanceToTF(tempend - physicalPiTrigger.GetComponent<CapsuleCollider>().height * 0.5f);
            lastCheckpiointTF = SplineCreator.Instance.spline.GetNearestPointTF(lastCheckpioint.transform.position);
            init = true;
        }
        if (debugPit)
        {
            return;
        }
        if (GameMode.Instance.state == GameMode.eState.ingame && !GameMode.Instance.IsOutro())
        {

            // The inactive check makes this run once per pit lap, because later frames find the
            // entrance already active.
            if (!firstCheckpoint.gameObject.activeSelf && nextPitActivation == GameMode.Instance.lap && GameMode.Instance.lap > 0) // the second to make it simple to use for the first activation 
            {
                firstCheckpoint.gameObject.SetActive(true);
                pitSignsParent.SetActive(true);
                physicalPiTrigger.SetActive(true);
                // The capsule is centred on its transform, so subtracting 75 puts its far end at
                // the entrance's far end, shifted by the car's current z.
                float tempend = GameMode.Instance.splinecar.GetPitInDistance() + entranceTriggerEnd - 75f + GameMode.Instance.car.transform.position.z;
                physicalPiTrigger.transform.position = new Vector3(GameMode.Instance.allLanes[0].position, 0, tempend);
            }
            else if (nextPitActivation < GameMode.Instance.lap)
            {
                // fix the problem in the case of +1 when the code didn't set the next pitAllowedIncrement 
                if (nextPitActivation > 0)// it is not the first pit in the game
                {
                    CanvasManager.Instance.HudCanvas.ShowConsuptionWarningGUI();

                }
                pitSignsParent.SetActive(false);
                firstCheckpoint.gameObject.SetActive(false);
                // pit++ passes the count before incrementing, so the first call uses 0. The lap
                // span returned is, for example, 5000 / 1200 + 0.5 = 4.67, truncated to 4.
                pitAllowedIncrement = SplineCreator.Instance.CalulateFuleConsuptionForTrack((TuningManager.Instance.baseSpeed * GameMode.Instance.baseSpeedMultiplier), pit++);
                // Schedules the next opening that many laps later; for example, from 0 with a span
                // of 4, the entrance opens on lap 4.
                nextPitActivation += pitAllowedIncrement;
                GameMode.Instance.SetNextAccidentActivation(pitAllowedIncrement);// accident lap 
                physicalPiTrigger.SetActive(false);

            }

        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    /// <summary>
    /// shifting the pit if the player has stayed too long on the track , this is not depending on the consumption . just too long 
    /// </summary>
    /// <param name="shift"></param>
    public void Transport(Vector3 shift)
    {

        // Only the physical trigger moves, opposite to the given vector; signs and checkpoints
        // stay where they are.
        physicalPiTrigger.transform.position -= shift;

    }

    public int getNextPitActivation()
    {
        return nextPitActivation;
    }



    public float GetPitEndDistance()
    {
        // Same base as the trigger's z in Update, without the 75 centring and the car's z.
        return GameMode.Instance.splinecar.GetPitInDistance() + entranceTriggerEnd;
    }
    public void gameOver()
    {
        if (physicalPiTrigger.activeSelf)
        {
            physicalPiTrigger.SetActive(false);
        }
    }



    public Vector3 GetPhysicalPitPosition()
    {
        return physicalPiTrigger.transform.position;

    }

    public float GetPitSignZOffset()
    {
        return XYZOffset.z;
    }
    /// <summary>
    /// it doesn't care about the entrance object 
    /// </summary>
    /// <returns></returns>
    public int GetNextPitActivationLap()
    {

        return nextPitActivation;
    }

    public float GetNextPitDist()
    {
        // The trigger position from Update plus one spline length per lap still to go; for
        // example, pit lap 5 on lap 3 adds two lap lengths.
        return GameMode.Instance.splinecar.GetPitInDistance() + entranceTriggerEnd - 75f + GameMode.Instance.car.transform.position.z + (nextPitActivation - GameMode.Instance.lap) * SplineCreator.Instance.spline.Length;
    }
    /// <summary>
    /// returns true only if the player is at the (nextPitActivation) lap, not after passing it
    /// </summary>
    /// <returns></returns>
    public bool IsPitLap()
    {
        // Same lap test that opens the entrance in Update, without the check for an already active
        // entrance.
        if (nextPitActivation == GameMode.Instance.lap && GameMode.Instance.lap > 0)
        {
            return true;
        }
        return false;
    }
}
