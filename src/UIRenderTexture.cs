/*
 * Drives one offscreen camera whose target texture is shown in UI, switching it between a flag
 * from the Flags prefab and a reward box or card pack from the Rewards3D prefab. Each mode spawns
 * its prefab under this object at the local origin if needed, moves the camera to that mode's
 * transform with its own field of view, enables it and shows the given UI object. Reset turns the
 * camera off, destroys the spawned objects and hides the UI object, and OnValidate replays modes
 * from the inspector while debug is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRenderTexture : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] private bool debug;
    [SerializeField] private int _cardCount;

    [Space(20)]
    [SerializeField] private FlagTYpes type;
    [SerializeField] private FlagPos pos;
    [SerializeField] private bool reparent; 
    [SerializeField] private FlagAnim anim;
    [SerializeField] private float waveSpeed;

    [SerializeField] private BoxType boxType;

    [SerializeField] private bool startCardPack;
    private bool lastStartCardPack;

    [Header("Cam positions")]
    [SerializeField] private  Camera cam;
    [SerializeField] private Transform flagTR;
    [SerializeField] private Transform boxTR;
    [SerializeField] private Transform cardPackTR;


    private static UIRenderTexture instance;

    [Header("Flag")]
    [SerializeField] private Flags flagsPrefab;
    [SerializeField] private float flagFOV = 90f;
    [HideInInspector] public Flags flags;
    
    [Header("Reward Box")]
    [SerializeField] private Rewards3D rewards3DPrefab;
    [SerializeField] private float boxFOV = 60;
    [SerializeField] private float cardPackFOV = 60f;
    Rewards3D rewards3D;
    GameObject waveObject;
    BoxType lastBoxType;
    FlagTYpes lastFlagType;

    public static UIRenderTexture Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Later copies are destroyed before cam is touched; the camera starts disabled so it renders
    /// only while a mode is shown.
    /// </summary>
    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        else
        {
            DestroyImmediate(gameObject);
            return;
        }

        if (cam == null)
        {
            cam = GetComponentInChildren<Camera>();
        }
        if (cam.isActiveAndEnabled)
            cam.enabled = false;
    }

    public void SetFlag(GameObject waveObject, FlagTYpes type, FlagPos pos, bool reParent = false, FlagAnim anim = FlagAnim.unknown, float speed = 0f)
    {
        // Reset first, so any box or card pack and the earlier UI object go away before the flag
        // appears.
        Reset();

        if (flags == null)
        {
            
            flags = Instantiate(flagsPrefab, transform);
            flags.transform.localPosition = Vector3.zero;
            flags.transform.localRotation = Quaternion.identity;
        }

        flags.SetFlag(type, pos, reParent, anim, speed);

        
        cam.transform.SetTransform(flagTR);

        cam.fieldOfView = flagFOV;
        cam.enabled = true;
        
        if (waveObject != null)
        {
            // The first RawImage under waveObject shows the camera's target texture; keeping
            // waveObject lets Reset hide it later.
            waveObject.GetComponentInChildren<RawImage>().texture = cam.targetTexture;
            this.waveObject = waveObject;
            waveObject.SetActive(true);
        }
    }

    /// <summary>
    /// Unlike SetFlag this doesn't call Reset: an existing Rewards3D and any flag stay, and the
    /// canvas is only shown, not given the texture.
    /// </summary>
    public void SetRewardBox(GameObject canvas, BoxType type, int cardCount = -1)
    {
        if (rewards3D == null)
        {
            rewards3D = Instantiate(rewards3DPrefab, transform);
            rewards3D.transform.localPosition = Vector3.zero;
            rewards3D.transform.localRotation = Quaternion.identity;
        }

        cam.transform.SetTransform(boxTR);
        cam.fieldOfView = boxFOV;
        cam.enabled = true;

        if (canvas != null)
        {
            waveObject = canvas;
            waveObject.SetActive(true);
        }

        rewards3D.ActivateReward(type, cardCount);
    }

    void GetReward3D()
    {
        if (rewards3D == null)
        {
            rewards3D = Instantiate(rewards3DPrefab, transform);
            rewards3D.transform.localPosition = Vector3.zero;
            rewards3D.transform.localRotation = Quaternion.identity;
        }
    }

    public void Reset()
    {
        if (cam != null && cam.isActiveAndEnabled)
        {
            cam.enabled = false;
        }
        if (flags != null)
        {
            // Destroy takes effect at frame end, but the fields are nulled below so the next mode
            // spawns fresh objects.
            Destroy(flags.gameObject);
        }
        if (rewards3D != null)
        {
            Destroy(rewards3D.gameObject);
        }
        if (waveObject != null)
        {
            waveObject.SetActive(false);
        }
        waveObject = null;

        flags = null;
        rewards3D = null;
    }

    /// <summary>
    /// Places the camera at tr at once whatever the duration, then yields one frame.
    /// </summary>
    public IEnumerator MoveCam(Transform tr, float duration = -1)
    {
        if (duration < 0)
        {
            cam.transform.SetTransform(tr);
        }
        else
        {
            cam.transform.SetTransform(tr);
        }
        yield return null;
    }

    /// <summary>
    /// Does nothing until a box or card pack has been spawned.
    /// </summary>
    public void OpenBox(int cardCount, BaseTuning tuning = null)
    {
        if (rewards3D != null)
        {
            rewards3D.OpenBox(cardCount, tuning);
        }
    }

    public void DebugOpen()
    {
        OpenBox(_cardCount);
    }

    /// <summary>
    /// Reuses or spawns the Rewards3D and leaves any flag in place; the camera is enabled only
    /// after the pack is set up.
    /// </summary>
    public void ActivateCardPack(GameObject canvas, BaseTuning tuning, int pieces)
    {
        GetReward3D();

        if (canvas != null)
        {
            waveObject = canvas;
            waveObject.SetActive(true);
        }

        cam.transform.SetTransform(cardPackTR);
        cam.fieldOfView = cardPackFOV;

        rewards3D.ActivateCardPack(tuning, pieces);

        cam.enabled = true;
    }

    private void OnValidate()
    {
        // Each inspector value is compared with the last one acted on, so a change applies once:
        // None or unknown destroy the box or flag, other values rebuild it without a UI object,
        // and toggling startCardPack opens a pack with the debug card count or calls Reset.
        if (debug)
        {
            if (lastBoxType != boxType)
            {
                if (boxType == BoxType.None)
                {
                    if (rewards3D != null)
                        Destroy(rewards3D.gameObject);
                    rewards3D = null;
                    lastBoxType = boxType;
                }
                else
                {
                    SetRewardBox(null, boxType, _cardCount);
                    lastBoxType = boxType;
                }
            }

            if (lastFlagType != type)
            {
                if (type == FlagTYpes.unknown)
                {
                    if (flags != null)
                        Destroy(flags.gameObject);
                    flags = null;
                    lastFlagType = type;
                }
                else
                {
                    SetFlag(null, type, pos, reparent, anim, waveSpeed);
                    lastFlagType = type;
                }
            }

            if (lastStartCardPack != startCardPack)
            {
                if (startCardPack)
                {
                    ActivateCardPack(null, null,_cardCount);
                }
                else
                {
                    Reset();
                }
                lastStartCardPack = startCardPack;
            }
        }
    }
}
