/*
 * Owns the single main camera and moves it between camera rigs as the race changes phase: racing,
 * start, pit, pit enter and exit, outro, end and a share shot. Awake replaces the scene's main
 * camera with a prefab copy and gathers the racing rigs. Every switch then goes through
 * ActivateCamera, which turns off the previous rig, parents the main camera to the new one and
 * resets its GameCamera. Start, pit and share rigs are built at runtime from SplineCreator's
 * splines and GameMode's lanes and car, so those singletons must be ready first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CameraManager : MonoBehaviour
{
    [Space(8)]public Camera mainCamera;
    [Space(8)]public GameObject racingCamera;
    /// <summary>
    /// Racing rigs in switching order: the scene's own CarCamera first when one exists, then the
    /// rigs from the CameraSet prefab. Awake assigns a new list, so any inspector value is
    /// discarded.
    /// </summary>
    [HideInInspector]public List<CarCamera> racingCameras;
    public List<GameCamera> startCameras;
    public List<GameCamera> outroCameras;
    public List<GameCamera> endCameras;
    public List<GameCamera> pitCameras;
    public List<GameCamera> pitEnterCamera;
    public List<GameCamera> pitExitCamera;

    /// <summary>
    /// Field of view read from the freshly created main camera; rigs without a CarCamera restore it
    /// on activation.
    /// </summary>
    public float base_fov;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; other code reaches the manager through it.
    /// </summary>
    public static CameraManager Instance;

    /// <summary>
    /// The rig object the main camera is parented to; null until the first ActivateCamera call.
    /// </summary>
    private GameObject activeCameraObject = null;
    /// <summary>
    /// GameCamera on the active rig object, or null when that object has none, in which case
    /// RegisterDistance does nothing.
    /// </summary>
    private GameCamera activeCamera = null;
    private GameObject cameraSet;
    /// <summary>
    /// Index into racingCameras; starts at 0 and is moved only by the three racing camera methods.
    /// </summary>
    private int activeRacingCamera;
    private void Awake()
    {
        Instance = this;

        // Camera.main must be present at Awake; the scene camera is destroyed and a copy of the
        // MainCamera resource takes its place.
        Destroy(Camera.main.gameObject);
        GameObject camGO = Resources.Load("MainCamera") as GameObject;
        mainCamera = Instantiate(camGO).GetComponent<Camera>();

        racingCameras = new List<CarCamera>();
        // A CarCamera already in the scene takes index 0, which shifts every prefab rig up by one.
        CarCamera oldCam = FindObjectOfType<CarCamera>();
        if ( oldCam )
        {
            racingCameras.Add( oldCam );
        }

        base_fov = mainCamera.fieldOfView;

        cameraSet = Resources.Load("CameraSet") as GameObject;
        // Reassigned from the loaded prefab to its instantiated copy, so cameraSet refers to the
        // live object afterwards.
        cameraSet = Instantiate( cameraSet );
        CarCamera[] racCams = cameraSet.transform.GetComponentsInChildren<CarCamera>(true);
        for( int i = 0; i < racCams.Length; ++i )
        {
            // Each rig's SplineCar gets the racingCamera transform added to its renderTransforms;
            // all rigs start inactive and are switched on one at a time.
            racCams[i].GetComponent<SplineCar>().renderTransforms.Add(racingCamera.transform);
            racCams[i].gameObject.SetActive( false );
            racingCameras.Add( racCams[i] );
        }
    }
    /// <summary>
    /// Deactivates the current rig, activates the one at index, binds it to GameMode's car, resets
    /// it and saves the index to Profile. An index equal to the count wraps to 0, so with three
    /// rigs index 3 selects rig 0; any other value is used as given. Returns the chosen rig's
    /// object name.
    /// </summary>
    public string  SetRacingCamera( int index )
    {
        racingCameras[activeRacingCamera].gameObject.SetActive( false );
        activeRacingCamera = index;
        if( activeRacingCamera == racingCameras.Count )
            activeRacingCamera = 0;
        racingCameras[activeRacingCamera].gameObject.SetActive( true );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().SetCar( GameMode.Instance.car.gameObject );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().ResetCam();
        Profile.Instance.racingCamera = activeRacingCamera;
        return racingCameras[activeRacingCamera].gameObject.name;
    }
    /// <summary>
    /// Same steps as SetRacingCamera with the next index, wrapping from the last rig back to 0.
    /// </summary>
    public string StepRacingCamera()
    {
        racingCameras[activeRacingCamera].gameObject.SetActive( false );
        activeRacingCamera++;
        if( activeRacingCamera == racingCameras.Count )
            activeRacingCamera = 0;
        racingCameras[activeRacingCamera].gameObject.SetActive( true );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().SetCar( GameMode.Instance.car.gameObject );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().ResetCam();
        Profile.Instance.racingCamera = activeRacingCamera;
        return racingCameras[activeRacingCamera].gameObject.name;
    }
    /// <summary>
    /// Steps backwards; from index 0 it wraps to the last rig, Count-1.
    /// </summary>
    public string StepDownRacingCamera()
    {
        racingCameras[activeRacingCamera].gameObject.SetActive( false );
        activeRacingCamera--;
        if( activeRacingCamera < 0 )
            activeRacingCamera = racingCameras.Count-1;
        racingCameras[activeRacingCamera].gameObject.SetActive( true );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().SetCar( GameMode.Instance.car.gameObject );
        racingCameras[activeRacingCamera].GetComponent<CarCamera>().ResetCam();
        Profile.Instance.racingCamera = activeRacingCamera;
        return racingCameras[activeRacingCamera].gameObject.name;
    }
    public string ActiveCameraName()
    {
        return racingCameras[activeRacingCamera].gameObject.name;
    }

    /// <summary>
    /// Clears the static reference so nothing reaches a destroyed manager through Instance.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
    }
    /// <summary>
    /// Restores the racing rig index saved in Profile, then makes the racingCamera object the
    /// active rig.
    /// </summary>
    public void ActivateRacingCamera()
    {
        Debug.Log("Sqitch to racing camera");
        SetRacingCamera(Profile.Instance.racingCamera);
        ActivateCamera(racingCamera);
    }
    /// <summary>
    /// Does nothing when no pit rigs exist; otherwise Random.Range with int bounds excludes the
    /// upper bound, so each index from 0 to Count-1 can be chosen.
    /// </summary>
    public void ActivatePitCamera()
    {
        if(pitCameras.Count == 0)
            return;
        Debug.Log("Sqitch to pit camera");
        int index = Random.Range(0, pitCameras.Count);
        ActivateCamera(pitCameras[index].gameObject);
    }
    /// <summary>
    /// Needs a rig already active, because activeCameraObject is read before the switch.
    /// </summary>
    public void ActivatePitEnterCamera()
    {
        if(pitEnterCamera.Count == 0)
            return;
        Debug.Log("Sqitch to pit enter camera");
        Transform prevCamTr = activeCameraObject.transform;
        int index = Random.Range(0, pitEnterCamera.Count);
        ActivateCamera(pitEnterCamera[index].gameObject);
    }
    public void ActivatePitExitCamera()
    {
        if(pitExitCamera.Count == 0)
            return;
        Debug.Log("Sqitch to pit exit camera");
        Transform prevCamTr = activeCameraObject.transform;
        int index = Random.Range(0 ,pitExitCamera.Count);
        ActivateCamera(pitExitCamera[index].gameObject);
    }
    /// <summary>
    /// The list is emptied first, so CreateStartCamera always runs and adds one new rig, which the
    /// random pick then selects. The spline drop point is set for that rig's lifeTime plus 1.5
    /// seconds, and GameMode.allDistance is read from the resulting dropTF, so those two calls must
    /// stay in this order. Always returns true.
    /// </summary>
    public bool ActivateStartCamera()
    {
        startCameras.Clear();
        if( startCameras.Count == 0 )
        {
            CreateStartCamera();
        }
        Debug.Log("Switch to start camera");
        int index = Random.Range(0, startCameras.Count);
        ActivateCamera(startCameras[index].gameObject);
        SplineCreator.Instance.SetDropTFForTime(startCameras[index].lifeTime + 1.5f);
        GameMode.Instance.allDistance = SplineCreator.Instance.spline.TFToDistance(SplineCreator.Instance.dropTF);
        return true;
    }
    /// <summary>
    /// Returns false without switching when no outro rigs are configured.
    /// </summary>
    public bool ActivateOutroCamera()
    {
        if(outroCameras.Count == 0)
            return false;
        Debug.Log("Sqitch to outro camera");
        int index = Random.Range(0, outroCameras.Count);
        ActivateCamera(outroCameras[index].gameObject);
        return true;
    }
    public void ActivateEndCamera()
    {
        if(endCameras.Count == 0)
            return;
        Debug.Log("Sqitch to end camera");
        int index = Random.Range(0, endCameras.Count);
        ActivateCamera(endCameras[index].gameObject);
        // The drop point is set for the end rig's lifeTime plus 2 seconds.
        SplineCreator.Instance.SetDropTFForTime(endCameras[index].lifeTime + 2f);
    }

    /// <summary>
    /// The single switch point used by every Activate method, MakeActivCamera and
    /// CreateShareCamera.
    /// </summary>
    private void ActivateCamera( GameObject camera )
    {
        // The previous rig is turned off before the new one is turned on; passing the already
        // active object leaves it active.
        if( activeCameraObject )
            activeCameraObject.gameObject.SetActive(false);

        activeCameraObject = camera;
        activeCameraObject.gameObject.SetActive(true);
        // Parenting makes the main camera move with the rig.
        mainCamera.transform.parent = activeCameraObject.transform;

        // Rigs with a CarCamera leave the main camera's current local pose and field of view
        // untouched; all others snap it to the rig's pose and restore base_fov.
        if (activeCameraObject.GetComponent<CarCamera>() == null)
        {
            mainCamera.transform.localPosition = Vector3.zero;
            mainCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
            mainCamera.transform.position = activeCameraObject.transform.position;
            mainCamera.transform.rotation = activeCameraObject.transform.rotation;
            mainCamera.fieldOfView = base_fov;
        }

        // Reset(true) runs on every activation, so a rig used a second time is reset again.
        activeCamera = activeCameraObject.GetComponent<GameCamera>();
        if ( activeCamera )
            activeCamera.Reset(true);
    }

    /// <summary>
    /// Forwards a position to the active GameCamera; ignored when the active rig has none.
    /// </summary>
    public void RegisterDistance( Vector3 position )
    {
        if ( activeCamera )
            activeCamera.RegisterDistance( position );
    }

    /// <summary>
    /// Switches only when camera is not already active; the object must carry a GameCamera, which
    /// receives target and is reset again after ActivateCamera's own reset.
    /// </summary>
    public void MakeActivCamera( GameObject camera, Transform target )
    {
        if (activeCameraObject != camera)
        {
            ActivateCamera(camera);
            camera.GetComponent<GameCamera>().SetTarget(target);
            camera.GetComponent<GameCamera>().Reset(true);
        }
    }

    public GameObject GetActiveCamera()
    {
        return activeCameraObject;
    }

    /// <summary>
    /// Builds one start rig with a random setup at a spline point a set time from the finish line:
    /// 2 seconds for the two Middle setups, 1 second for the others. The new rig is appended to
    /// startCameras.
    /// </summary>
    public void CreateStartCamera()
    {
        float lifeTime = 2.5f;
        for( int i = 0; i < startCameras.Count; i++ )
            startCameras[i].lifeTime = lifeTime;

        // The Count member is excluded by Random.Range, so one of the five real setups is chosen.
        eStartCameraSetup setup = (eStartCameraSetup)Random.Range(0,(int)eStartCameraSetup.eCS_StartCameraSetupCount);
        float tf = 0;
        switch (setup)
        {
            case eStartCameraSetup.eCS_Middle_Outer:
            case eStartCameraSetup.eCS_Middle_Inner:
                tf = SplineCreator.Instance.GetTFFromFinishLineForTime(2f);
                break;
            default:
                tf = SplineCreator.Instance.GetTFFromFinishLineForTime(1f);
                break;
        }
        Vector3 position = SplineCreator.Instance.spline.Interpolate(tf);
        Vector3 tangent = SplineCreator.Instance.spline.GetTangent(tf);
        // Cross(up, tangent) gives a horizontal vector at right angles to the track; the lane
        // offsets below are multiplied by it.
        Vector3 left = Vector3.Cross(Vector3.up, tangent);
        GameObject startCamera;

        GameCamera startCameraScript = null;
        startCamera = new GameObject("StartCamera");
        switch (setup)
        {
            case eStartCameraSetup.eCS_Ground_Inner:
            case eStartCameraSetup.eCS_Ground_Middle:
                startCameraScript = startCamera.AddComponent<GameCamera>();
                startCameraScript.shaking = true;
                startCameraScript.shake_by_distance = true;
                startCameraScript.shake_by_closest_car = true;
                startCameraScript.max_shake_distance = 10f;
                startCameraScript.shake_intensity = 0.025f;
                startCameraScript.shakeSpeed = 1.5f;
                startCameraScript.lookSpeed = 0f;
                startCameraScript.lifeTime = lifeTime;

                // Ground_Inner sits 1.5 times the lane 0 to lane 1 spacing to the side;
                // Ground_Middle sits half the lane 2 to lane 1 spacing to either side at random.
                // With lanes at -3, 0 and 3 those offsets are -4.5 and ±1.5 along left.
                if ( setup == eStartCameraSetup.eCS_Ground_Inner )
                    position += left * ( GameMode.Instance.racingLanes[0].position - GameMode.Instance.racingLanes[1].position ) * 1.5f;
                else
                {
                    float random = ( GameMode.Instance.racingLanes[2].position - GameMode.Instance.racingLanes[1].position ) * 0.5f;
                    position += left * ( Random.Range( 0, 2 ) == 0 ? random : -random );
                }

                RaycastHit hit2;
                // Casts down from 10 units above onto the GroundForRay layer within 100 units; on
                // a hit the rig sits 0.2 above ground, otherwise it keeps the spline height.
                if(Physics.Raycast((position + new Vector3(0, 10f, 0)), -Vector3.up, out hit2, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
                    position = hit2.point + new Vector3(0, 0.2f, 0);

                startCamera.transform.position = position;
                // Faces along the negative tangent, looking back along the spline.
                startCamera.transform.rotation = Quaternion.LookRotation( -tangent);
                break;
            case eStartCameraSetup.eCS_Middle_Inner:
            case eStartCameraSetup.eCS_Middle_Outer:
                startCameraScript = startCamera.AddComponent<GameCamera>();
                // Outer zooms to a goal_fov of 30 between 1 and 3 seconds; Inner zooms to 10
                // between 1.5 and 2.5.
                if ( setup == eStartCameraSetup.eCS_Middle_Outer)
                {
                    startCameraScript.zooming = true;
                    startCameraScript.goal_fov = 30f;
                    startCameraScript.startTime = 1f;
                    startCameraScript.endTime = 3f;
                }
                else
                {
                    startCameraScript.zooming = true;
                    startCameraScript.goal_fov = 10f;
                    startCameraScript.startTime = 1.5f;
                    startCameraScript.endTime = 2.5f;
                }
                startCameraScript.lifeTime = lifeTime;
                startCameraScript.lookSpeed = 10f;

                // Offsets are measured from lane 1: Inner uses lane 0 minus 5, Outer lane 2 plus
                // 2. With lanes at -3, 0 and 3 that gives -8 and 5 along left.
                if( setup == eStartCameraSetup.eCS_Middle_Inner )
                    position += left * ( GameMode.Instance.racingLanes[0].position - 5 - GameMode.Instance.racingLanes[1].position );
                else
                    position += left * ( GameMode.Instance.racingLanes[2].position + 2 - GameMode.Instance.racingLanes[1].position );

                RaycastHit hit;
                // Same downward cast as the ground setups, but the rig is lifted 5 units above the
                // hit.
                if(Physics.Raycast((position + new Vector3(0, 10f, 0)), -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
                    position = hit.point + new Vector3(0, 5f, 0);
                
                startCamera.transform.position = position;
                break;
            // The GoPro rig is not positioned here; its new object starts at the world origin.
            case eStartCameraSetup.eCS_GoPro:
                startCameraScript = startCamera.AddComponent<GameCameraGoPro>();
                startCameraScript.shaking = true;
                startCameraScript.shake_intensity = 0.001f;
                startCameraScript.shakeSpeed = 0.1f;
                startCameraScript.lookSpeed = 0f;
                startCameraScript.lifeTime = lifeTime;
                startCameraScript.goal_fov = 10f;
                break;
        }
        // The end-of-life event is replaced by a fresh UnityEvent wired only to
        // GameMode.startCameraEnded, so GameMode.Instance must exist here.
        startCameraScript.Reset(true);
        startCameraScript.LifeTimeEnded = new UnityEvent();
        startCameraScript.LifeTimeEnded.AddListener(new UnityAction(GameMode.Instance.startCameraEnded));


        startCameras.Add(startCameraScript);
    }

    private enum eStartCameraSetup
    {
        eCS_Ground_Inner = 0,
        eCS_Ground_Middle,
        eCS_Middle_Inner,
        eCS_Middle_Outer,
        eCS_GoPro,
        eCS_StartCameraSetupCount,
    }

    /// <summary>
    /// Rebuilds one FollowCamera per pit setup, five in all, each moving between
    /// relativeCoordinates and relativeCoordinatesTo over SplineModePIT.pitTime and left inactive
    /// until ActivatePitCamera picks one.
    /// </summary>
    public void CreatePitCameras(Transform pit)
    {
        pitCameras.Clear();

        for (int i = 0; i < (int)ePitCameraSetup.eCP_PitCameraSetupCount; ++i)
        {
            GameObject newCameraGO = new GameObject("PitCamera" + i.ToString());

            GameCamera newCamera = null;
            
            ePitCameraSetup setup = (ePitCameraSetup)i;
            switch (setup)
            {
                case ePitCameraSetup.eCP_MovingSideView:
                case ePitCameraSetup.eCP_MovingFrontView:
                case ePitCameraSetup.eCP_MovingRearView:
                case ePitCameraSetup.eCP_MovingFrontViewMovingUpward:
                case ePitCameraSetup.eCP_MovingRandom:
                    newCamera = newCameraGO.AddComponent<FollowCamera>();
                    FollowCamera moovingCamera = newCamera as FollowCamera;
                    moovingCamera.move = true;
                    if( setup == ePitCameraSetup.eCP_MovingSideView )
                    {
                        moovingCamera.lookDirection = eLookDirection.eLD_Side;
                        if( setup == ePitCameraSetup.eCP_MovingSideView )
                        {
                            moovingCamera.relativeCoordinates = new Vector3(3f, 0.5f, 3f);
                            moovingCamera.relativeCoordinatesTo = new Vector3(3f, 0.5f, -3f);
                        }
                    }
                    else if( setup == ePitCameraSetup.eCP_MovingRandom )
                    {
                        moovingCamera.lookDirection = eLookDirection.eLD_Nothing;
                        // MovingRandom starts at x 5 to 7, y 0.2 to 3 and z -5 to 5; the end y and
                        // z come from the start y. For a = 1 the end y is 3 - (1 - 1/2.8) * 2.8 =
                        // 1.2, and z is then 5 - (1 - 1.2/10) * 10 = -3.8.
                        float x = UnityEngine.Random.Range( 5f, 7f );
                        float a = UnityEngine.Random.Range( 0.2f, 3f );
                        float z = UnityEngine.Random.Range( -5f, 5f );
                        moovingCamera.relativeCoordinates = new Vector3( x, a, z );
                        x = UnityEngine.Random.Range( 5f, 7f );
                        a = 3f - ( 1f - Mathf.Abs( a / 2.8f ) ) * 2.8f;
                        z = 5 - ( 1f - Mathf.Abs( a / 10 ) ) * 10;
                        moovingCamera.relativeCoordinatesTo = new Vector3( x, a, z );
                    }
                    else
                    {
                        moovingCamera.lookDirection = eLookDirection.eLD_Front;
                        if ( setup != ePitCameraSetup.eCP_MovingFrontViewMovingUpward )
                        {
                            // Front uses z = 5 and Rear z = -5; x slides from -0.75 to 0.75 at
                            // that depth.
                            float z = setup == ePitCameraSetup.eCP_MovingFrontView ? 5 : -5;
                            moovingCamera.relativeCoordinates = new Vector3(-0.75f, 0.5f, z);
                            moovingCamera.relativeCoordinatesTo = new Vector3(0.75f, 0.5f, z);
                        }
                        else
                        {
                            // The upward view picks z = 5 or -5 at random, rises from y 0.2 to 1.5
                            // and moves one unit toward zero: 5 becomes 4, -5 becomes -4.
                            float z = Random.Range(0, 2) == 0 ? 5 : -5;
                            moovingCamera.relativeCoordinates = new Vector3(-0.1f, 0.2f, z);
                            moovingCamera.relativeCoordinatesTo = new Vector3(0.1f, 1.5f, z - Mathf.Sign(z));
                        }
                    }
                    moovingCamera.time = SplineModePIT.pitTime;
                    moovingCamera.WorldSpace = false;
                    moovingCamera.rayCast = false;
                    pitCameras.Add(newCamera);
                    newCameraGO.SetActive(false);
                    
                    break;
            }
        }
    }
    enum ePitCameraSetup
    {
        eCP_MovingSideView = 0,
        eCP_MovingFrontView,
        eCP_MovingRearView,
        eCP_MovingFrontViewMovingUpward,
        eCP_MovingRandom,
        eCP_PitCameraSetupCount,
    }

    /// <summary>
    /// Builds five drive-in rigs around the point reached after three quarters of driveInTime, with
    /// speed falling linearly from s0 to 24.5872 over driveInTime, so a is the deceleration and d
    /// the distance covered. For s0 = 50 and time 4: a = 6.3532, time becomes 3, d = 150 - 3.1766 *
    /// 9 ≈ 121.41.
    /// </summary>
    public void CreateDriveInPitCameras()
    {
        pitEnterCamera.Clear();
        float time = SplineModePIT.driveInTime;
        float s0 = GameMode.Instance.car.topSpeed * GameMode.Instance.baseSpeedMultiplier;
        float a = ( s0 - 24.5872f ) / time;
        time *= 0.75f;
        float d = s0 * time - a / 2f * time * time;
        SplineCreator.Instance.pitSpline.Refresh();
        float tf = SplineCreator.Instance.pitSpline.DistanceToTF(d);
        Vector3 pos = SplineCreator.Instance.pitSpline.Interpolate(tf);
        Vector3 tangent = SplineCreator.Instance.pitSpline.GetTangent( tf );
        Vector3 left = Vector3.Cross( Vector3.up, tangent );

        for ( int i = 0; i < 5; ++i )
        {
            GameObject newCameraGO = new GameObject("DriveInPitCamera" + i.ToString());

            GameCamera newCamera = null;

            newCamera = newCameraGO.AddComponent<GameCamera>();
            float height = UnityEngine.Random.Range(1f, 20f);
            // Even indices go 10 units along left and odd ones 5 units the other way, each 1 to 20
            // up and up to 5 along the tangent.
            newCameraGO.transform.position = pos + new Vector3(0, height, 0) + left * (i % 2 == 0 ? 10 : -5) + tangent * UnityEngine.Random.Range(-5f, 5f);
            RaycastHit hit2;
            // Casts from 50 above onto GroundForRay; on a hit the same random height is kept above
            // the ground instead of above the spline point.
            if (Physics.Raycast((newCameraGO.transform.position + new Vector3(0, 50, 0)), -Vector3.up, out hit2, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
                newCameraGO.transform.position = hit2.point + Vector3.up * height;

            newCameraGO.SetActive(false);
            newCamera.lookSpeed = 5f;
            newCamera.zooming = true;
            newCamera.goal_fov = 20;
            newCamera.startTime = 1f;
            newCamera.endTime = 2.5f;
            newCamera.shaking = true;
            newCamera.shake_by_distance = true;
            newCamera.shake_by_closest_car = true;
            newCamera.max_shake_distance = 30f;
            newCamera.shake_intensity = 0.01f;
            newCamera.shakeSpeed = 0.5f;

            pitEnterCamera.Add(newCamera);
        }
    }
    /// <summary>
    /// Five drive-out rigs scattered around pit: 1 to 5 up, 3 to 7 along pit.right and -5 to 5
    /// along pit.forward, with no ground cast; their settings match the drive-in rigs.
    /// </summary>
    public void CreatedriveOutPitCameras(Transform pit)
    {
        pitExitCamera.Clear();
        for (int i = 0; i < 5; ++i)
        {
            GameObject newCameraGO = new GameObject("DriveOutPitCamera" + i.ToString());

            GameCamera newCamera = null;

            newCamera = newCameraGO.AddComponent<GameCamera>();
            newCameraGO.transform.position = pit.position + new Vector3(0, UnityEngine.Random.Range(1f, 5f), 0) + pit.right * UnityEngine.Random.Range(3f, 7f) + pit.forward * UnityEngine.Random.Range(-5f, 5f);
            newCameraGO.SetActive(false);
            newCamera.lookSpeed = 5f;
            newCamera.zooming = true;
            newCamera.goal_fov = 20;
            newCamera.startTime = 1f;
            newCamera.endTime = 2.5f;
            newCamera.shaking = true;
            newCamera.shake_by_distance = true;
            newCamera.shake_by_closest_car = true;
            newCamera.max_shake_distance = 30f;
            newCamera.shake_intensity = 0.01f;
            newCamera.shakeSpeed = 0.5f;

            pitExitCamera.Add(newCamera);
        }
    }
    /// <summary>
    /// Places a share rig at the car's position plus (10, 10, 10), drops it to 2 above ground when
    /// the cast hits, and makes it the active rig before calling SetCamera. If SetCamera returns
    /// under 15, rotation is turned by pi; when the new result is smaller than the first, the turn
    /// is undone and SetCamera runs again.
    /// </summary>
    public void CreateShareCamera()
    {
        GameObject newCameraGO = new GameObject("ShareCamera");

        ShareCamera newCamera = null;

        newCamera = newCameraGO.AddComponent<ShareCamera>();
        Vector3 pos = GameMode.Instance.splinecar.getObject().transform.position + new Vector3(1f, 1f, 1f) * 10f;
        RaycastHit hit2;
        if (Physics.Raycast((pos + new Vector3(0, 50, 0)), -Vector3.up, out hit2, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
            pos = hit2.point + Vector3.up * 2;
        newCameraGO.transform.position = pos;

        newCameraGO.SetActive(false);
        newCamera.zooming = true;
        newCamera.goal_fov = 40;

        ActivateCamera(newCameraGO);

        float dist = newCamera.SetCamera();
        if( dist < 15 )
        {
            newCamera.rotation += Mathf.PI;
            if( dist > newCamera.SetCamera() )
            {
                newCamera.rotation -= Mathf.PI;
                newCamera.SetCamera();
            }
        }
    }
}
