/*
 * Drives the popup for one crate slot. Init picks the slot's tuned crate and fills in the title,
 * artwork, drop-tier markers and base gold reward. Update then runs every frame, reading the
 * crate's availability and remaining time to choose which single opening option is shown and what
 * gold price it carries. Every purchase, ad or free path ends in OpenCrateFree, which opens the
 * crate through its slot and hides the popup. While enabled, the popup also registers Hide with
 * the canvas manager's escape handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CratePopup : MonoBehaviour
{
    /// <summary>
    /// Gold price of an early open when less than one hour remains.
    /// </summary>
    private const int LOWOPENPRIZE = 10;
    /// <summary>
    /// Gold price of an early open when two or more hours remain.
    /// </summary>
    private const int HIGHOPENPRIZE = 50;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private Image crate;
    private int CrateId;
    [SerializeField]
    private Text rewardGoldText;

    [SerializeField]
    private GameObject chanceBronz;
    [SerializeField]
    private GameObject chanceSilver;
    [SerializeField]
    private GameObject chanceGold;
    [SerializeField]
    private GameObject chanceEpic;


    /// <summary>
    /// Crate data taken from TuningManager by slot ID; Update does nothing while it is null.
    /// </summary>
    private Crate mCrate;
    private CrateSlot CrateSlot;

    [SerializeField]
    GameObject videoButton;
    [SerializeField]
    GameObject scButton;
    [SerializeField]
    GameObject hcButton;
    [SerializeField]
    GameObject freeOpen;
    [SerializeField]
    Text hcPrizeText;

    [SerializeField]
    GameObject CashBonusObject;

    /// <summary>
    /// While true, the video and gold buttons in the under-one-hour band stay hidden, and Hide
    /// leaves the popup open.
    /// </summary>
    bool tapedVideo;
    /// <summary>
    /// Gold price that OpenCrateHC charges and the confirmation shows; Update sets it to 0, 10 or
    /// 50 by remaining time.
    /// </summary>
    int hcPrize;

    void OnEnable()
    {
        // Cleared on each enable so the first Update rewrites the price text for the current time
        // band.
        hcPrize = 0;
        // Paired with the removal in OnDisable so an inactive popup never stays in the escape
        // handler list.
        CanvasManager.Instance.escapeDelegates.Add(Hide);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(Hide);
    }

    public void Init(CrateSlot crateSlot)
    {
        CrateId = crateSlot.ID;
        CrateSlot = crateSlot;

        // IDs 0, 1 and 2 map to the low, medium and heavy crates; any other ID leaves mCrate as it
        // was.
        switch (CrateId)
        {
            case 0:
                mCrate = TuningManager.Instance.lowCrate;
                break;
            case 1:
                mCrate = TuningManager.Instance.mediumCrate;
                break;
            case 2:
                mCrate = TuningManager.Instance.heavyCrate;
                break;
            default:
                break;
        }

        float levelMultiplier = Profile.Instance.levelMultiplier;
        // The multiplier is compared as a rounded percentage: 0.95 gives 95 and shows the cash
        // bonus, while 0.996 rounds to 100 and hides it.
        int levelPercent = Mathf.RoundToInt(levelMultiplier * 100);
        if (levelPercent < 100)
        {
            CashBonusObject.SetActive(true);
        }
        else
        {
            CashBonusObject.SetActive(false);
        }
        switch (CrateId)
        {
            case 0:
                titleText.text = "Small crate";
                crate.sprite = SetupManager.Instance.lightToolbox;
                chanceBronz.SetActive(true);
                chanceSilver.SetActive(true);
                chanceGold.SetActive(false);
                chanceEpic.SetActive(false);
                rewardGoldText.text = TuningManager.Instance.SmallLootCrateBaseHC.ToString();
                break;
            case 1:
                titleText.text = "Normal crate";
                crate.sprite = SetupManager.Instance.meduimToolbox;

                chanceBronz.SetActive(true);
                chanceSilver.SetActive(true);
                chanceGold.SetActive(true);
                chanceEpic.SetActive(false);
                rewardGoldText.text = TuningManager.Instance.MediumLootCrateBaseHC.ToString();
                break;
            case 2:
                titleText.text = "Large crate";
                chanceBronz.SetActive(true);
                chanceSilver.SetActive(true);
                chanceGold.SetActive(true);
                chanceEpic.SetActive(true);
                rewardGoldText.text = TuningManager.Instance.LargeLootCrateBaseHC.ToString();
                // The large crate's artwork depends on the selected driver's team car type and is
                // only set when the Image is assigned; a type not listed keeps the current sprite.
                if (crate)
                {
                    DriverTuning dt = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
                    switch (TuningManager.Instance.GetCarsType(dt))
                    {
                        case TeamCarsType.Ford:
                            crate.sprite = SetupManager.Instance.fordToolbox;
                            break;
                        case TeamCarsType.Toyota:
                            crate.sprite = SetupManager.Instance.toyotaToolbox;
                            break;
                        case TeamCarsType.Chevrolet:
                            crate.sprite = SetupManager.Instance.chevroleToolbox;
                            break;
                    }
                }
                break;
        }
    }

    void Update()
    {
        if (mCrate != null)
        {
            // An available crate shows only the free-open button and a zeroed timer.
            if (mCrate.CrateAvailable)
            {
                timerText.text = "00:00:00";

                videoButton.SetActive(false);
                hcButton.SetActive(false);
                scButton.SetActive(false);
                freeOpen.SetActive(true);
            }
            else
            {
               
                freeOpen.SetActive(false);
                // Remaining time picks the option. For 00:45:10 (Hour 0) the video and 10-gold
                // buttons show, for 01:30:00 (Hour 1) only the soft cash button, and for 03:00:00
                // (Hour 3) only the 50-gold button.
                if (mCrate.crateTime.Hour < 1)
                {
                    videoButton.SetActive(!tapedVideo);
                    scButton.SetActive(false);
                    // The price label is rewritten only when the band changes, not on every frame.
                    if (hcPrize != LOWOPENPRIZE)
                    {
                        hcPrize = LOWOPENPRIZE;
                        hcPrizeText.text = LOWOPENPRIZE.ToString();
                    }
                    hcButton.SetActive(!tapedVideo);
                }
                else if (mCrate.crateTime.Hour < 2)
                {
                    if (hcPrize != 0)
                    {
                        hcPrize = 0;
                    }

                    videoButton.SetActive(false);
                    hcButton.SetActive(false);
                    scButton.SetActive(true);
                }
                else
                {
                    if (hcPrize != HIGHOPENPRIZE)
                    {
                        hcPrize = HIGHOPENPRIZE;
                        hcPrizeText.text = HIGHOPENPRIZE.ToString();
                    }

                    videoButton.SetActive(false);
                    hcButton.SetActive(true);
                    scButton.SetActive(false);
                }
                // Each part is zero-padded to two digits, so 1 h 5 m 9 s shows as "01:05:09".
                timerText.text = mCrate.crateTime.Hour.ToString("00") + ":" + mCrate.crateTime.Minute.ToString("00") + ":" + mCrate.crateTime.Second.ToString("00");
            }
        }
    }

    void OpenCrateFree()
    {
        // Every opening path finishes here, so the slot opens the crate before the popup
        // deactivates.
        CrateSlot.OpenCrate();
        gameObject.SetActive(false);
    }

    void OpenCrateVideoAd()
    {
        // The crate opens only if the callback reports success; a dismissed video leaves the popup
        // as it is.
        UpsightAdManager.Instance.ShowRewardedVideo("opencrate", succes =>
        {
            if (succes)
            {
                UpsightAdManager.Instance.RecordCustomEvent("ads.watched.open_crate", null);
                OpenCrateFree();
            }
        });
    }

    void OpenCrateSC()
    {
        // Costs a fixed 3000 soft cash. If SpendSc returns false, nothing else happens and the
        // popup stays open.
        if (Profile.Instance.SpendSc(3000, true))
        {
            UpsightAdManager.Instance.RecordCustomEvent("resource.softcash.spent.open_crate.3000", null);
            OpenCrateFree();
        }
    }
    void OpenCrateHC()
    {
        // Charges hcPrize as it stands when the confirmation is accepted; a failed spend leaves
        // the crate closed.
        if (Profile.Instance.SpendGold(hcPrize, true))
        {
            UpsightAdManager.Instance.RecordCustomEvent("resource.gold.spent.open_crate." + hcPrize.ToString(), null);

            OpenCrateFree();
        }
    }
    public void OpenCrateButtonClick(int index)
    {
        // Index 1 starts the video, 2 and 3 open a gold or soft cash confirmation whose Yes runs
        // the matching purchase, and any other index opens the crate at once.
        switch (index)
        {
            case 1:
                OpenCrateVideoAd();
                break;
            case 2:
                CanvasManager.Instance.CreatePopupCanvas("Popup::Title_08", "Popup::Message_08", "Button::Yes", OpenCrateHC, CanvasManager.Instance.DestroyPopupCanvas, false, true, hcPrize.ToString(), false);
                break;
            case 3:
                 CanvasManager.Instance.CreatePopupCanvas("Popup::Title_09", "Popup::Message_09", "Button::Yes", OpenCrateSC, CanvasManager.Instance.DestroyPopupCanvas, false, true, string.Empty, false);
                break;
            default:
                OpenCrateFree();
                break;
        }
    }
    public void Hide()
    {
        if (!tapedVideo)
            gameObject.SetActive(false);
    }
}
