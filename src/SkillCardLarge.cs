/*
 * Shows the large skill card and handles skill upgrades paid with fragments. Start fills it from
 * the selected driver and the player alias. ShowUpgradeSpellPopup checks the skill cap and the
 * price, then opens a confirm popup, a shop popup or a maxed-out notice. Confirming calls
 * UpgradeSpell, which spends the fragments, raises the skill by 0.01, saves the profile, records
 * an event and redraws the values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SkillCardLarge : MonoBehaviour
{

	[SerializeField]
	private Image driver;
	[SerializeField]
	private Text driverName;
	[SerializeField]
	private Image carLogo;
	[SerializeField]
	private GameObject tireMax;
	[SerializeField]
	private GameObject speedMax;
	[SerializeField]
	private GameObject laneChange;
	[SerializeField]
	private GameObject repairMax;
	[SerializeField]
	private GameObject fuelRefill;
	[SerializeField]
    private GameObject repairspeed;    
	[SerializeField]
	private GameObject tireSpeed;   
	[SerializeField]
	private GameObject fuelMax;
    public Button backButton;


    public void Start()
    {
        UpdateCard();
    }

    /// <summary>
    /// Each general skill is rounded to whole percent, so 0.07 becomes 7. A zero value shows "+".
    /// </summary>
    private void SetCardSkills()
    {
        var value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.Speed) * 100.0f);
        speedMax.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.LaneChange) * 100.0f);
        laneChange.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.FuelConsumption) * 100.0f);
        fuelMax.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.RefuelSpeed) * 100.0f);
        fuelRefill.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.TireWear) * 100.0f);
        tireMax.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.TireChangeSpeed) * 100.0f);
        tireSpeed.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.RepairSpeed) * 100.0f);
        repairspeed.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();

        value = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(SkillType.Health) * 100.0f);
        repairMax.GetComponentInChildren<Text>().text = (value == 0) ? "+" : value.ToString();
    }

    private void UpdateCard()
    {
        DriverTuning driver = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();

        TeamCarsType driverType = TuningManager.Instance.GetCarsType(driver);

        this.driver.sprite = driver.DriverImage;

        carLogo.sprite = TuningManager.Instance.GetCarLogo(driverType);

        driverName.text = Profile.Instance.playerAlias;

        SetCardSkills();
    }

    /// <summary>
    /// The index is cast straight to SkillType, so each button's index must follow that enum's
    /// order.
    /// </summary>
    public void ShowUpgradeSpellPopup(int index)
    {
        var type = (SkillType)index;

        var value = TuningManager.Instance.GetGeneralSkillValue(type);
        if (value < TuningManager.MAX_GENERAL_SKILL)
        {

            var percent = Mathf.RoundToInt(value * 100.0f);
            // The current percent indexes the price table, so a skill at 0.05 costs
            // SKILL_PRIZE[5].
            var upgradePrice = TuningManager.SKILL_PRIZE[percent];

            if ((int)Profile.Instance.Fragment >= upgradePrice)
            {


                CanvasManager.Instance.CreatePopupCanvas(new PopupCanvasDesc()
                {
                    title = "Popup::Title_20",
                    description = "Popup::Message_20",
                    positiveButtonText = "Button::Yes",
                    positiveEvent = () =>
                    {
                        UpgradeSpell(type, upgradePrice);
                    },
                    negativeEvent = () =>
                    {
                        CanvasManager.Instance.DestroyPopupCanvas();
                    },
                    prize = upgradePrice,
                    currencyIcon = eCurrency.fragment

                }, upgradePrice);
            }
            else
            {
                CanvasManager.Instance.CreatePopupCanvas(
                "Popup::Title_20",
                "Popup::Message_21", "Button::GoToShop",
                () =>
                {
                    CanvasManager.Instance.ShowShop(3, 2);

                },
                () =>
                {
                    CanvasManager.Instance.DestroyPopupCanvas();
                }, false, prize: (upgradePrice - (int)Profile.Instance.Fragment).ToString(), showSkillButton: false);
            }

        }
        else
        {
            CanvasManager.Instance.CreatePopupCanvas(
            "Popup::Title_20",
            "Popup::Message_22", "Button::Ok");
        }
    }

    /// <summary>
    /// Nothing changes unless SpendFragment succeeds.
    /// </summary>
    public void UpgradeSpell(SkillType type, int prize)
    {

        if (Profile.Instance.SpendFragment(prize))
        {
            // Rounds to two decimals so repeated +0.01 steps do not drift. For example, 0.05 +
            // 0.01 is stored as 0.06.
            var newValue = (float)Math.Round(TuningManager.Instance.GetGeneralSkillValue(type) + 0.01f,2);
            TuningManager.Instance.SetGeneralSkillValue(type, newValue);

            SetupManager.Instance.SaveProfile();

            // The event name has the form resource.fragment.spent.<lowercase skill>.<prize>, for
            // example resource.fragment.spent.speed.30.
            UpsightAdManager.Instance.RecordCustomEvent("resource.fragment.spent."+type.ToString().ToLower()+"."+prize, null);
            SetCardSkills();
        }

    }

}
