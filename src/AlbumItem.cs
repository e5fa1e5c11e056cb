/*
 * Shows one driver or paint job card. UpdateItem runs on every enable and from Album. It gets the
 * pieces text and the unlocked flag from TuningManager.ItemPieces, then fills the texts, artwork,
 * rarity frame and one badge per nonzero stat. The artwork uses the normal material when unlocked
 * and the gray one when locked. Pilot-type tunings are cast to DriverTuning and all others to
 * PaintjobTuning. View and QuitLargeView switch screens through the album's canvas, so an Album
 * instance must exist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AlbumItem : AlbumItemUpdater
{


    public Image rearity;

    public BaseTuning Tuning;

    public GameObject PiecesHolder;
    public Text piecesText;
    public Text firstName;
    public Text tierText;
    public Text typeText;
    public Text fragmantText;


    public GameObject tireMax;
    public GameObject speedMax;
    public GameObject laneChange;
    public GameObject repairMax;
    public GameObject fuelRefill;
    public GameObject repairspeed;
    public GameObject tireSpeed;
    public GameObject fuelMax;


    public Image carLogo;
    public Image Driver;
    public Image Paint;
    public Image Number;
    public Text Info;
    public GameObject unlock;

    [SerializeField]
    private Material grayMaterial;
    [SerializeField]
    private Material normalMaterial;

    private MaskableGraphic[] graphics;

    void OnEnable()
    {
        UpdateItem();
    }

    /// <summary>
    /// Each stat badge appears only when its value is nonzero. The value is shown multiplied by
    /// 100, so a Speed of 0.05 is displayed as that fraction times 100.
    /// </summary>
    private void SetCardSkills()
    {
        if (Tuning.Speed != 0)
        {
            speedMax.SetActive(true);
            speedMax.GetComponentInChildren<Text>().text = (Tuning.Speed * 100).ToString();
        }
        else { speedMax.SetActive(false); }

        if (Tuning.LaneChange != 0)
        {
            laneChange.SetActive(true);
            laneChange.GetComponentInChildren<Text>().text = (Tuning.LaneChange * 100).ToString();
        }
        else { laneChange.SetActive(false); }


        if (Tuning.FuelConsumption != 0)
        {
            fuelMax.SetActive(true);
            fuelMax.GetComponentInChildren<Text>().text = (Tuning.FuelConsumption * 100).ToString();
        }
        else { fuelMax.SetActive(false); }

        if (Tuning.RefuelSpeed != 0)
        {
            fuelRefill.SetActive(true);
            fuelRefill.GetComponentInChildren<Text>().text = (Tuning.RefuelSpeed * 100).ToString();
        }
        else { fuelRefill.SetActive(false); }

        if (Tuning.TireWear != 0)
        {
            tireMax.SetActive(true);
            tireMax.GetComponentInChildren<Text>().text = (Tuning.TireWear * 100).ToString();
        }
        else { tireMax.SetActive(false); }

        if (Tuning.TireChangeSpeed != 0)
        {
            tireSpeed.SetActive(true);
            tireSpeed.GetComponentInChildren<Text>().text = (Tuning.TireChangeSpeed * 100).ToString();
        }
        else { tireSpeed.SetActive(false); }

        if (Tuning.RepairSpeed != 0)
        {
            repairspeed.SetActive(true);
            repairspeed.GetComponentInChildren<Text>().text = (Tuning.RepairSpeed * 100).ToString();
        }
        else { repairspeed.SetActive(false); }

        if (Tuning.Health != 0)
        {
            repairMax.SetActive(true);
            repairMax.GetComponentInChildren<Text>().text = (Tuning.Health * 100).ToString();
        }
        else { repairMax.SetActive(false); }
    }

    /// <summary>
    /// The unlock control, when assigned, is always hidden here. The pieces counter is shown only
    /// while the item is still locked.
    /// </summary>
    void SetupCardButtons(bool unlocked)
    {
        if (unlock != null)
        {
            unlock.SetActive(false);
        }

        PiecesHolder.gameObject.SetActive(!unlocked);
    }

    public override void UpdateItem()
    {
        if(Tuning!=null)
        {
            var req = TuningManager.Instance.ItemPieces(Tuning);
			bool unlocked;
			// The out parameter decides both the pieces counter's visibility and the gray or
			// normal material below.
			piecesText.text = TuningManager.Instance.ItemPieces(Tuning, out unlocked);
            SetCardTexts();
            SetCardImages();
            SetupCardButtons(unlocked);
            SetCardSkills();
            SetCardRarity();

            var mat = unlocked ? normalMaterial : grayMaterial;
            rearity.material = mat;
            Driver.material = mat;
            Paint.material = mat;
            Number.material = mat;
            carLogo.material = mat;


            DriverTuning driver = (DriverTuning)TuningManager.Instance.GetDriverByUID(Tuning.UniqueID);
            // A card whose id matches no driver (a paint job of its own) keeps its logo.
            if (driver != null)
            {
                TeamCarsType type = TuningManager.Instance.GetCarsType(driver);

                carLogo.sprite = TuningManager.Instance.GetCarLogo(type);
            }

            if (Info != null && driver != null)
            {
                // Each '$'-separated part of the driver info goes on its own line, so "a$b"
                // becomes "a\nb\n", with a trailing newline.
                string[] modifiers = driver.info.Split(new char[] { '$' });
                Info.text = string.Empty;
                for (int i = 0; i < modifiers.Length; i++)
                {
                    Info.text += modifiers[i] + "\n";
                }
            }

            if (Number)
            {
                Number.gameObject.SetActive(Tuning.Type != eTuningType.Paint);
            }

        }

        // Runs even when Tuning is null, so colors refresh on every call.
        GuiColorer.Refresh();
    }

    /// <summary>
    /// Passes the tuning together with its own Pieces count to TuningManager, then redraws so the
    /// unlocked state and materials update.
    /// </summary>
    public void UnlockCard()
    {

        TuningManager.Instance.DropTuningCardByname(Tuning, Tuning.Pieces);
        UpdateItem();
    }

    /// <summary>
    /// Any rarity other than Common, Uncommon or Rare falls through to the epic sprite and the
    /// "Epic" text. The sprites come from Profile, not from Album's sprite fields.
    /// </summary>
    void SetCardRarity()
    {
        rearity.sprite = Tuning.Rarity == eRarity.Common ? Profile.Instance.commonCardSprite :
                                             Tuning.Rarity == eRarity.Uncommon ? Profile.Instance.uncommonCardSprite :
                                               Tuning.Rarity == eRarity.Rare ? Profile.Instance.rareCardSprite :
                                               Profile.Instance.epicCardSprite;

        typeText.text = Tuning.Rarity == eRarity.Common ? "Common" :
                                             Tuning.Rarity == eRarity.Uncommon ? "Uncommon" :
                                               Tuning.Rarity == eRarity.Rare ? "Rare" :
                                               "Epic";
    }

    void SetCardTexts()
    {
        tierText.text = Tuning.Tier.ToString();
        fragmantText.text = TuningManager.Instance.FragmentPieces(Tuning).ToString();
        firstName.text = Tuning.NameID;
    }

    void SetCardImages()
    {
        if (Tuning.Type == eTuningType.Pilot)
        {
            Driver.gameObject.SetActive(true);
            Paint.gameObject.SetActive(false);
            DriverTuning pilot = (DriverTuning)Tuning;
            Driver.sprite = pilot.DriverImage;
            Number.sprite = pilot.RaceNumberImage;
        }
        else
        {
            Driver.gameObject.SetActive(false);
            Paint.gameObject.SetActive(true);
            PaintjobTuning pj = (PaintjobTuning)Tuning;
            Paint.sprite = pj.PaintJobImage;
        }
    }

    public void View()
    {
        Album.Instance.Canvas.OnShowLargeItem(Tuning);
    }

    public void QuitLargeView()
    {
        Album.Instance.Canvas.OnShowAlbum();
    }
}
