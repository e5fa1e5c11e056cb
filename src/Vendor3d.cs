/*
 * Controls a 3D trailer scene. Per-level groups of objects and animators are revealed one after
 * another while the camera glides to the marker of a revealed level. A single static instance is
 * kept and is reached through Instance. On enable, the component takes over the camera, applies
 * the selected driver's textures and colors, and can switch on the gyroscope, which then turns the
 * camera within marker angles every physics tick. On disable, it restores the field of view and
 * the gyro state and sends every group an exit trigger.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class VendorAnimation
{
    public int level;
    public System.Collections.Generic.List<Animator> animators;
    public System.Collections.Generic.List<GameObject> objects;
    public Transform camPos;
    /// <summary>
    /// Field of view that SetCam moves to when this entry's camPos is chosen.
    /// </summary>
    public float TargetFOV = 94;
}

public class Vendor3d : MonoBehaviour
{
    /// <summary>
    /// animation in the beginning of the scene change
    /// </summary>
    public System.Collections.Generic.List<VendorAnimation> vendorAnimations = new System.Collections.Generic.List<VendorAnimation>();
    [SerializeField]
    private Vector2 randomAnimDelay = new Vector2(0.4f, 0.9f);

    private static Vendor3d instance;
    public static Vendor3d Instance
    {
        get
        {
            return instance;
        }
    }
    Material origMat;
    Material tempMat;
    int animCount = 0;


    /// <summary>
    /// Texture and color setup for trailer
    /// </summary>
    [SerializeField]
    GameObject driverImageGO, carImageGO;
    [SerializeField]
    System.Collections.Generic.List<GameObject> trailerImagesGO;
    [SerializeField]
    GameObject trailerBaseGO;
    [SerializeField]
    System.Collections.Generic.List<GameObject> doorsGO;

    /// <summary>
    /// Gyroscope 
    /// </summary>
    public Transform cameraPostion;
    public Camera cam;
    public Transform target;

    private float origFOV;
    [SerializeField]
    private float TargetFOV = 94;

    public bool useGyro;
    bool origGyro;

    public Transform minVectorPos, maxVectorPos;
    private Vector2 minMaxGyroAngle = new Vector2(0.2f, 0.2f);
    /// <summary>
    /// These defaults are replaced in Awake by the marker transforms' local Euler angles, which
    /// bound the gyro turning.
    /// </summary>
    private Vector2 minVector = new Vector2(358f, 53f);
    private Vector2 maxVector = new Vector2(8f, 63f);

    private Vector2 gyroRotationVector = new Vector2();
    bool gyroActive;

    /// <summary>
    /// Other code can invoke this to reapply textures and colors. SetTextureAndColor is subscribed
    /// only while the component is enabled.
    /// </summary>
    public System.Action refreshVendor;

    private Transform tempCamTR;


    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        else
        {
            // A newer instance destroys the older one's whole GameObject and takes its place.
            DestroyImmediate(instance.gameObject);
            instance = this;
        }
        minVector.x = minVectorPos.localEulerAngles.x;
        minVector.y = minVectorPos.localEulerAngles.y;

        maxVector.x = maxVectorPos.localEulerAngles.x;
        maxVector.y = maxVectorPos.localEulerAngles.y;
    }
    public void PlayAnimations(int trailerLevel, bool start)
    {

        // Clamping keeps the level within the list, so a level above the entry count reveals every
        // group.
        animCount = Mathf.Clamp(trailerLevel, 0, vendorAnimations.Count);
        StartCoroutine(AnimationsEnum(animCount, start));
    }

    /// <summary>
    /// The camera move in progress. A new move stops it first so two moves never drive the camera
    /// at once.
    /// </summary>
    IEnumerator current;
    IEnumerator AnimationsEnum(int level, bool start)
    {
        int i = 0;
        // With start, every group from 0 up to level is revealed in turn. Without start, only the
        // group at level - 1 is revealed; for example, level 3 runs only i = 2.
        if (start)
        {
            i = 0;
        }
        else
        {
            i = Mathf.Max(level - 1, 0);
        }

        int camLevel = 0;
        while (i < level)
        {
            if (current != null)
            {
                StopCoroutine(current);
                current = null;
            }
            // Without start, the camera targets the highest entry below level that has a camPos,
            // so markers on entries 0 and 2 at level 3 pick 2. With start, it keeps the latest
            // revealed entry that has one.
            if (!start)
            {
                for (int x = 0; x < level; x++)
                {
                    if (vendorAnimations[x].camPos != null)
                    {
                        camLevel = x;
                    }
                }
            }

            else if (vendorAnimations[i].camPos != null)
            {
                camLevel = i;
            }
            // camLevel starts at 0, so entry 0 needs a camPos for SetCam to read.
            current = SetCam(camLevel);
            StartCoroutine(current);
            foreach (var item in vendorAnimations[i].objects)
            {
                item.SetActive(true);
            }
            foreach (var item in vendorAnimations[i].animators)
            {
                item.SetTrigger("enter");
            }
            yield return new WaitForSeconds(Random.Range(randomAnimDelay.x, randomAnimDelay.y));
            i++;
        }
    }

    IEnumerator SetCam(int level)
    {
        float currentFov = cam.fieldOfView;
        Vector3 currentPos = cam.transform.position;
        Quaternion currentRot = cam.transform.rotation;

        float nextFOV = vendorAnimations[level].TargetFOV;
        Vector3 nextPos = vendorAnimations[level].camPos.position;
        Quaternion nextRot = vendorAnimations[level].camPos.rotation;
        // timer / fade falls from 1 to 0, so each Lerp moves from the starting pose toward the
        // target over fade seconds. The final assignments snap onto the target because the loop
        // ends short of it.
        float timer = fade;
        while (timer > 0)
        {
            cam.fieldOfView = Mathf.Lerp(nextFOV, currentFov, timer / fade);
            cam.transform.position = Vector3.Lerp(nextPos, currentPos, timer / fade);
            cam.transform.rotation = Quaternion.Lerp(nextRot, currentRot, timer / fade);
            timer -= Time.deltaTime;
            yield return null;
        }
        cam.fieldOfView = nextFOV;
        cam.transform.position = nextPos;
        cam.transform.rotation = nextRot;
    }

    void OnEnable()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        // Saved so OnDisable can restore it. Position and rotation are not saved.
        origFOV = cam.fieldOfView;
        cam.fieldOfView = vendorAnimations[0].TargetFOV;
        cam.transform.SetTransform(vendorAnimations[0].camPos, false, true, false, false);

        if (DayNIght.Instance != null)
        {
            DayNIght.Instance.gameObject.SetActive(true);
        }
        if (Application.isPlaying)
        {
            if (useGyro)
            {
                // The previous gyro state is kept so OnDisable can put it back.
                origGyro = Input.gyro.enabled;
                Input.gyro.enabled = useGyro;

            }
        }
        SetTextureAndColor();
        // Subscribed after the first call, so later refreshVendor invocations reapply the current
        // driver and paint job.
        refreshVendor += SetTextureAndColor;
    }

    void OnDisable()
    {
        if (useGyro)
        {
            Input.gyro.enabled = origGyro;
        }
        if (DayNIght.Instance != null)
        {
            DayNIght.Instance.gameObject.SetActive(false);
        }
        refreshVendor -= SetTextureAndColor;
        cam.fieldOfView = origFOV;
        //set up things
        for (int i = 0; i < vendorAnimations.Count; i++)
        {
            foreach (var item in vendorAnimations[i].animators)
            {
                // Every group gets the exit trigger and is hidden, so a later PlayAnimations with
                // start reveals them from scratch.
                item.SetTrigger("exit");
            }
            foreach (var item in vendorAnimations[i].objects)
            {
                item.SetActive(false);
            }
        }

    }

    private void SetTextureAndColor()
    {
        var driver = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
        var paint = (PaintjobTuning)TuningManager.Instance.GetSelectedPaintTuning();

        if (driverImageGO != null && driver != null)
        {
            // The sprite is cut out into its own texture so the material shows only that sprite,
            // not its whole source texture, and the scale tiles it 5 by 5.
            driverImageGO.GetComponent<Renderer>().material.SetTexture("_MainTex", CreateTextureFromSpirte(driver.DriverImage));
            driverImageGO.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(5, 5));
        }
        if (carImageGO != null && paint != null)
        {
            carImageGO.GetComponent<Renderer>().material.SetTexture("_MainTex", CreateTextureFromSpirte(paint.PaintJobImage));
            carImageGO.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(5, 8));
        }

        // Trailer textures load from Resources by the driver's pitboxName. Nothing changes when no
        // such texture exists.
        Texture2D tempTex = driver != null ? Resources.Load<Texture2D>(driver.pitboxName) : null;
        if (carImageGO != null && driver != null && tempTex != null)
        {
            foreach (var item in trailerImagesGO)
            {
                item.GetComponent<Renderer>().material.SetTexture("_MainTex", tempTex);
            }
        }

        // All three color types of the selected driver feed the _Color, _ColorG and _ColorB
        // properties of the trailer base and of each door.
        Color color1 = TuningManager.Instance.GetDriverColor(driver, ColorTypes.BaseColor);
        Color color2 = TuningManager.Instance.GetDriverColor(driver, ColorTypes.ExtraColor);
        Color color3 = TuningManager.Instance.GetDriverColor(driver, ColorTypes.BackGroundColor);

        origMat = trailerBaseGO.GetComponent<MeshRenderer>().materials[1];
        trailerBaseGO.GetComponent<MeshRenderer>().materials[1] = new Material(origMat.shader);
        tempMat = trailerBaseGO.GetComponent<MeshRenderer>().materials[1];
        tempMat.name = "tempMat";

        tempMat.SetColor("_Color", color1);
        tempMat.SetColor("_ColorG", color2);
        tempMat.SetColor("_ColorB", color3);

        foreach (var item in doorsGO)
        {
            origMat = item.GetComponent<MeshRenderer>().materials[0];
            item.GetComponent<MeshRenderer>().materials[0] = new Material(origMat.shader);
            tempMat = item.GetComponent<MeshRenderer>().materials[0];
            tempMat.name = "tempMat";

            tempMat.SetColor("_Color", color1);
            tempMat.SetColor("_ColorG", color2);
            tempMat.SetColor("_ColorB", color3);
        }
    }
    /// <summary>
    /// Copies the sprite's rectangle of pixels out of its source texture. GetPixels needs that
    /// texture to be readable.
    /// </summary>
    private Texture2D CreateTextureFromSpirte(Sprite sprite)
    {

        //make a new texture
        var croppedTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);

        //cut out piece of source texture.
        var pixels = sprite.texture.GetPixels((int)sprite.rect.x,
                (int)sprite.rect.y,
                (int)sprite.rect.width,
                (int)sprite.rect.height);

        //paste it onto the new texture
        croppedTexture.SetPixels(pixels);
        croppedTexture.Apply();

        return croppedTexture;
    }
    void FixedUpdate()
    {
        if (Application.isPlaying)
        {
            if (useGyro)
            {
                GetGyroAxis();
                MoveCamera();
            }
        }

    }

    void GetGyroAxis()
    {
        // Only the sign of each rotation rate is kept once it passes the threshold, so the camera
        // turns at a fixed rate however fast the device rotates.
        float xAxis = Input.gyro.rotationRateUnbiased.x;
        float yAxis = Input.gyro.rotationRateUnbiased.y;

        if (Mathf.Abs(xAxis) > minMaxGyroAngle.x)
        {
            gyroRotationVector = new Vector2(Mathf.Sign(xAxis), gyroRotationVector.y);
            gyroActive = true;
        }
        else
        {
            gyroRotationVector = new Vector2(0, gyroRotationVector.y);
            gyroActive = false;
        }
        // gyroActive ends true when either axis passes its threshold, because a y reading under
        // the threshold leaves the x result in place.
        if (Mathf.Abs(yAxis) > minMaxGyroAngle.y)
        {
            gyroRotationVector = new Vector2(gyroRotationVector.x, Mathf.Sign(yAxis));
            gyroActive = true;
        }
        else
        {
            gyroRotationVector = new Vector2(gyroRotationVector.x, 0);
        }
    }

    void MoveCamera()
    {
        if (gyroActive)
        {
            // Each physics tick turns the camera 0.1 degrees against the gyro sign, clamped
            // between the marker angles, taken from -180 to 180 so limits around 0 (358 to 8) hold.
            cam.transform.localEulerAngles = new Vector3(Mathf.Clamp(Mathf.DeltaAngle(0, cam.transform.localEulerAngles.x + (0.1f * -gyroRotationVector.x)), Mathf.DeltaAngle(0, minVector.x), Mathf.DeltaAngle(0, maxVector.x)),
                Mathf.Clamp(Mathf.DeltaAngle(0, cam.transform.localEulerAngles.y + (0.1f * -gyroRotationVector.y)), Mathf.DeltaAngle(0, minVector.y), Mathf.DeltaAngle(0, maxVector.y)));
        }
    }

    [SerializeField]
    float fade = 2.0f;
}
