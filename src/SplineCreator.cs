using UnityEngine;
using FluffyUnderware.Curvy;

/// <summary>
/// creates the spline for the track 
/// </summary>
public class SplineCreator : MonoBehaviour
{

    public Transform finishLinePosition;
    [HideInInspector]
    public float finishLinePositionTF;
    public static SplineCreator Instance;
    public Transform mileStoneItem;
    /// <summary>
    /// the parent object of the pit control points, leave null of no pit is wanted
    /// </summary> 
    public Transform pitControlpoints;
    [HideInInspector]
    public CurvySpline spline; // the spline of the track
    [HideInInspector]
    public CurvySpline pitSpline;  // the spline of the pit, leave null if not wanted
    /// <summary>
    /// offset to the racing line 
    /// </summary>
    public float shift;
    /// <summary>
    /// the position of the spline where the car should drop on the track
    /// measured by time from the finish line
    /// </summary>
    public float dropTF;
    [Range(1, 100)]
    public int cacheDensity = 50;

    private static int runs = 0;

    /// <summary>
    /// Builds a closed Catmull-Rom track spline from this object's children, then an open pit
    /// spline from pitControlpoints. Both sets of source points are destroyed once read.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        // create the pool
        if (FluffyUnderware.DevTools.DTSingleton<CurvyGlobalManager>.Instance.ControlPointPool)
        {
             FluffyUnderware.DevTools.DTSingleton<CurvyGlobalManager>.Instance.ControlPointPool.Clear();
        }
        spline = CurvySpline.Create();
        spline.Orientation = FluffyUnderware.Curvy.CurvyOrientation.Static;
        spline.Interpolation = CurvyInterpolation.CatmullRom;
        spline.Closed = true;
        // runs is static, so names stay distinct across scene reloads. It is incremented before
        // the pit spline is named, so the first run gives SplineCreated_0 and PitSplineCreated_1.
        spline.gameObject.name = "SplineCreated_" + runs;
        spline.CacheDensity = cacheDensity;
        runs++;
        // insert the spline points 
        for (int i = 0; i < transform.childCount; i++)
        { 
            var tempCP = transform.GetChild(i);
            var pos = tempCP.position;
            Vector3 shiftDirection = Vector3.right;
            if (shift != 0)
            {
                Vector3 chord = Vector3.forward; // for sure there must be one control point

                // Neighbours wrap around the loop. The last child stands in as the point before
                // child 0.
                if (i < transform.childCount - 1 && i > 0)
                {
                    chord = transform.GetChild(i + 1).position - transform.GetChild(i - 1).position;

                }
                else if (i == 0)
                {
                    chord = transform.GetChild(1).position - transform.GetChild(transform.childCount - 1).position;

                }
                else {
                    chord = transform.GetChild(0).position - transform.GetChild(transform.childCount - 2).position;
                }
                // This is the horizontal perpendicular to the chord. For a chord along +z it is
                // (-1,0,0), so a positive shift moves points to the left of travel.
                shiftDirection = Vector3.Cross(chord, Vector3.up).normalized;

            }
            // Every child except the last is always added.
            if (i < transform.childCount - 1)
            {
                if (shift != 0)
                {

                    pos = pos + shiftDirection * shift;
                    RaycastHit hit;
                    // Casts from 10 units above, 100 units down, against GroundForRay only. If
                    // nothing is hit, the shifted point keeps its original height.
                    if (Physics.Raycast(pos + new Vector3(0, 10, 0), -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
                    {
                        pos = hit.point;
                    }
                }

                spline.Add();
                spline.ControlPoints[spline.ControlPointCount - 1].position = pos;
            }
            else if ((tempCP.transform.position - transform.GetChild(0).position).sqrMagnitude > 1)
            {
                if (shift != 0)
                {
                    pos = pos + shiftDirection * shift;
                    RaycastHit hit;
                    if (Physics.Raycast(pos + new Vector3(0, 10, 0), -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
                    {
                        pos = hit.point;
                    }

                }
                spline.Add();
                spline.ControlPoints[spline.ControlPointCount - 1].position = pos;

            }
            // Destroy is deferred to the end of the frame, so childCount and GetChild stay stable
            // for the rest of this loop.
            Destroy(tempCP.gameObject);
        }
        // create the pit spline
        if (pitControlpoints)
        {
            // The pit spline gets no shift or ground snap, and its points are used exactly as
            // placed.
            pitSpline = CurvySpline.Create();
            pitSpline.Orientation = FluffyUnderware.Curvy.CurvyOrientation.Static;
            pitSpline.Closed = false;
            pitSpline.gameObject.name = "PitSplineCreated_" + runs;
            pitSpline.CacheDensity = cacheDensity;
            for (int i = 0; i < pitControlpoints.childCount; i++)
            {
                var tempCP = pitControlpoints.GetChild(i);
                pitSpline.Add();
                pitSpline.ControlPoints[pitSpline.ControlPointCount - 1].position = tempCP.position;
                Destroy(tempCP.gameObject);
            }
        }

    }

    private void OnDestroy()
    {
        Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        finishLinePosition.gameObject.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// calulates the position of the spline where the car should drop on the track
    /// measured by time from the finish line
    /// </summary>
    /// <param name="time"></param>
    public void SetDropTFForTime(float time)
    {
        // Refresh first so the nearest-point and length queries use current geometry.
        spline.Refresh();
        finishLinePositionTF = spline.GetNearestPointTF(finishLinePosition.position);
        if (pitSpline)
        {
            pitSpline.Refresh();
        }
        float dropDistance = GameMode.Instance.car.topSpeed * time;
        dropTF = spline.GetNearestPointTF(finishLinePosition.position - spline.transform.position);
        // Distance covered at top speed is turned into TF by dividing by the lap length. Example:
        // topSpeed 50, time 2 gives 100 units; on a 2000-unit lap that is 0.05, so a finish at
        // 0.02 gives -0.03, which wraps to 0.97. Only one wrap is applied, so the distance must be
        // under one lap.
        dropTF -= dropDistance / spline.Length;
        if (dropTF < 0)
        {
            dropTF = 1 + dropTF;
        }


    }


    /// <summary>
    /// used in tutorial 
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public float GetTFFromFinishLineForTime(float time)
    {
        spline.Refresh();
        finishLinePositionTF = spline.GetNearestPointTF(finishLinePosition.position);
        if (pitSpline)
        {
            pitSpline.Refresh();
        }
        float dropDistance = GameMode.Instance.car.topSpeed * time;
        float dropTF = spline.GetNearestPointTF(finishLinePosition.position - spline.transform.position);
        dropTF -= dropDistance / spline.Length;
        if (dropTF < 0)
        {
            dropTF = 1 + dropTF;
        }
        GameMode.Instance.allDistance = spline.TFToDistance(dropTF);
        return dropTF;

    }



    /// <summary>
    /// calculate the fuel usage for the track. pit is the count of pits for this race 
    /// </summary>
    /// <param name="speed"></param>
    /// <param name="pit"></param>
    /// <returns></returns>
    public int CalulateFuleConsuptionForTrack(float speed, int pit = 0)
    {
        spline.Refresh();
        float maxConsuptionDist = TuningManager.Instance.maxDistanceForConsuption;
        // Whole laps closest to maxDistanceForConsuption, rounded half up. Example: 5000 / 1200 =
        // 4.17, which gives 4. A lap longer than twice that distance gives 0.
        int repeat = (int)((maxConsuptionDist / spline.Length) + 0.5f);
        float distForRepeat = repeat * spline.Length;
        float timeForLapAtBaseSpeed = 1f / (maxConsuptionDist / TuningManager.Instance.baseSpeed);// max distance was driven with base Speed , 1 time limit between 0 to 1 , so we can calculate how long it will take the car to do a lap from his perspective
        float pitTime = (SplineModePIT.Instance.GetPitLength() * 3.75f);
        float pitTimeInTF = pitTime / TuningManager.Instance.baseSpeed * timeForLapAtBaseSpeed; // sends a distance , it calculates the TF rate for it
        float lapTimeInTF = distForRepeat / TuningManager.Instance.baseSpeed * timeForLapAtBaseSpeed;
        // This reduces to maxDist / distForRepeat. Example: 5000 / 4800 ≈ 1.04.
        float consPerLap = 1f / lapTimeInTF; // how much a lap money spent
        Tuning.consuption_rate = consPerLap * GameMode.Instance.baseSpeedMultiplier;// incase we drive faster the spend per lap will increase 
        // Each pit still reachable (maxPitCountCanBeReached - pit - 1) takes off the share of the
        // pit run, whose length is pitLength * 3.75 / maxDist.
        float pitConsPerLap = Tuning.consuption_rate * (pitTimeInTF * (TuningManager.Instance.maxPitCountCanBeReached - pit - 1));
        Tuning.consuption_rate -= pitConsPerLap;
        Tuning.consuption_rate *= GameComponents.Instance.fuelConsuptionFineTune;
        // The return value is the number of laps until the next pit.
        return repeat;



    }
}
