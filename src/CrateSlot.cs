using UnityEngine;

/// <summary>
/// One of the three crate slots on the mission screen. ID 0, 1 and 2 are the small, medium and
/// large crate.
/// </summary>
public class CrateSlot : MonoBehaviour
{
    public int ID;

    /// <summary>
    /// Empties the crate, marks the open-a-crate objective, drops the loot (which shows the reveal)
    /// and saves. The drop allows rarities up to one above the slot, as the crate popup shows:
    /// small Uncommon, medium Rare, large Epic.
    /// </summary>
    public void OpenCrate()
    {
        TuningManager tm = TuningManager.Instance;
        Crate crate = ID == 0 ? tm.lowCrate : (ID == 1 ? tm.mediumCrate : tm.heavyCrate);
        crate.crateEmpty = true;
        Objectives.Instance.crateOpened = true;
        tm.DropTuningCard((eRarity)(ID + 1), (eCrateType)ID);
        SetupManager.Instance.SaveProfile();
    }
}
