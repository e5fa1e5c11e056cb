using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the three crate slots on the mission screen. ID 0, 1 and 2 are the small, medium and
/// large crate.
/// </summary>
public class CrateSlot : MonoBehaviour
{
    public int ID;

    [SerializeField]
    private GameObject crateButton;
    [SerializeField]
    private Text timerText;

    Crate Crate
    {
        get
        {
            TuningManager tm = TuningManager.Instance;
            return ID == 0 ? tm.lowCrate : (ID == 1 ? tm.mediumCrate : tm.heavyCrate);
        }
    }

    /// <summary>
    /// The crate shows (and opens its popup) only while the slot holds one, with its time left, or
    /// READY once it opens for free.
    /// </summary>
    void Update()
    {
        Crate crate = Crate;
        crateButton.SetActive(!crate.crateEmpty);
        timerText.text = crate.crateEmpty ? "" : crate.CrateAvailable ? "READY" : crate.crateTime.ToString("HH:mm:ss");
    }

    /// <summary>
    /// Empties the crate, marks the open-a-crate objective, drops the loot (which shows the reveal)
    /// and saves. The drop allows rarities up to one above the slot, as the crate popup shows:
    /// small Uncommon, medium Rare, large Epic.
    /// </summary>
    public void OpenCrate()
    {
        Crate.crateEmpty = true;
        Objectives.Instance.crateOpened = true;
        TuningManager.Instance.DropTuningCard((eRarity)(ID + 1), (eCrateType)ID);
        SetupManager.Instance.SaveProfile();
    }
}
