/*
 * Plays the reward-opening animation. Depending on the crate type, it shows a tool box or a card
 * pack, waits for that animator to reach its opened state, and then triggers the card animator.
 * Animator states are compared by short-name hashes cached in Awake, so IsReady, CardIn and
 * CardOut act only when the card is in the state they expect. CardOut plays the exit animation and
 * runs a callback once the card is back in its default state. While enabled, it forces the
 * DayNIght object active with its cube map hidden, and it restores the earlier active state on
 * disable.
 */
using UnityEngine;
using System.Collections;

public class BoxOpenInfo : MonoBehaviour
{
    /// <summary>
    /// Callback that CardOutRoutine runs once the card has returned to its default state.
    /// </summary>
    public delegate void OutCalbback();
    /// <summary>
    /// Short-name hashes of animator states, set in Awake and compared against
    /// GetCurrentAnimatorStateInfo on layer 0.
    /// </summary>
    private int cardIdle;
    private int cardDefault;
    private int boxOpened;
    private int cardPackOpened;

    [Header("Camera")]
    public Camera animCamera;

    [Header("CardItem")]
    public AlbumItem cardItem;

    [Header("Animators")]
    public Animator animatorToolBox;
    public Animator animatorCardpacks;
    public Animator animatorCard;

    [Header("ToolBox")]
    public GameObject smallBox, mediumBox, chevroletBox, fordBox, toyotaBox;

    /// <summary>
    /// True only while the card animator's base layer is in the idle state, the same state CardOut
    /// requires.
    /// </summary>
    public bool IsReady
    {
        get
        {
            return animatorCard.GetCurrentAnimatorStateInfo(0).shortNameHash == cardIdle;
        }
    }

    eCrateType cratetype;

    void Awake()
    {
        cardIdle = Animator.StringToHash("SingleCard_Idle");
        cardDefault = Animator.StringToHash("New State");
        boxOpened = Animator.StringToHash("Opened_Idle");
        cardPackOpened = Animator.StringToHash("Pack_Idle_NO_CapB");
    }

    /// <summary>
    /// Active state of DayNIght, saved in OnEnable and restored in OnDisable.
    /// </summary>
    bool DayNIghtStatus;
    void OnEnable()
    {
        var dayNight = DayNIght.Instance;

        if(dayNight != null)
        {
            DayNIghtStatus = dayNight.gameObject.activeSelf;
            dayNight.gameObject.SetActive(true);
            dayNight.CubeMap.SetActive(false);
        }
    }

    void OnDisable()
    {
        var dayNight = DayNIght.Instance;

        if (dayNight != null)
        {
            dayNight.gameObject.SetActive(DayNIghtStatus);
            dayNight.CubeMap.SetActive(true);
        }
    }

    /// <summary>
    /// cratetype is stored first because CardIn reads it to pick its trigger. cardGame triggers the
    /// card at once, while cardpack and every other type start a coroutine that triggers the card
    /// only after the container opens. For large crates, carType picks one of three boxes: large
    /// with Ford shows only fordBox. Small and medium ignore carType.
    /// </summary>
    public void StartOpening(eCrateType type, TeamCarsType carType)
    {
        cratetype = type;

        switch (type)
        {
            case eCrateType.cardGame:
                {
                    animatorToolBox.gameObject.SetActive(false);
                    animatorCardpacks.gameObject.SetActive(false);
                    CardIn();
                }
                break;
            case eCrateType.cardpack:
                {
                    animatorToolBox.gameObject.SetActive(false);
                    animatorCardpacks.gameObject.SetActive(true);
                    StartCoroutine(OpenPack());
                }
                break;
            default:
                {
                    animatorToolBox.gameObject.SetActive(true);
                    animatorCardpacks.gameObject.SetActive(false);
                    smallBox.SetActive(type == eCrateType.small);
                    mediumBox.SetActive(type == eCrateType.medium);
                    chevroletBox.SetActive(type == eCrateType.large && carType == TeamCarsType.Chevrolet);
                    fordBox.SetActive(type == eCrateType.large && carType == TeamCarsType.Ford);
                    toyotaBox.SetActive(type == eCrateType.large && carType == TeamCarsType.Toyota);
                    StartCoroutine(OpenBox());
                }
                break;

        }

    }

    /// <summary>
    /// Does nothing unless the card is in its default state, so calls made while it is animating
    /// are ignored; the trigger name follows cratetype.
    /// </summary>
    public void CardIn()
    {
        if (animatorCard.GetCurrentAnimatorStateInfo(0).shortNameHash == cardDefault)
            switch (cratetype)
            {
                case eCrateType.cardGame:
                    {
                        
                        animatorCard.SetTrigger("in");
                    }
                    break;
                case eCrateType.cardpack:
                    {
                        animatorCard.SetTrigger("cardPack");
                    }
                    break;
                default:
                    {
                        animatorCard.SetTrigger("box");
                    }
                    break;
            }
    }

    /// <summary>
    /// If the card is not idle, the call is dropped and callback never runs.
    /// </summary>
    public void CardOut(OutCalbback callback)
    {
        if (animatorCard.GetCurrentAnimatorStateInfo(0).shortNameHash == cardIdle)
        {
            StartCoroutine(CardOutRoutine(callback));
        }

    }

    IEnumerator CardOutRoutine(OutCalbback callback)
    {
        animatorCard.SetTrigger("out");
        // Polls once per frame until the card reaches its default state; the callback may be null.
        while (animatorCard.GetCurrentAnimatorStateInfo(0).shortNameHash != cardDefault)
        {
            yield return null;
        }
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Sets both box triggers, then waits frame by frame for the opened idle state before sending
    /// the card its box trigger.
    /// </summary>
    IEnumerator OpenBox()
    {
        animatorToolBox.SetTrigger("open");
        animatorToolBox.SetTrigger("start");
        while (animatorToolBox.GetCurrentAnimatorStateInfo(0).shortNameHash != boxOpened)
            yield return null;
        animatorCard.SetTrigger("box");
    }
    /// <summary>
    /// Same as OpenBox for the card pack: it waits for the pack's idle state before sending the
    /// card its cardPack trigger.
    /// </summary>
    IEnumerator OpenPack()
    {
        animatorCardpacks.SetTrigger("tear");
        animatorCardpacks.SetTrigger("start");

        while (animatorCardpacks.GetCurrentAnimatorStateInfo(0).shortNameHash != cardPackOpened)
            yield return null;
        animatorCard.SetTrigger("cardPack");
    }
}
