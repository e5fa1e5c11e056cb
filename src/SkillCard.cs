/*
 * Shows the player's summary card in the album. Awake builds one SkillItem per skillsgrahics
 * entry, setting each one's icon, color and starting value. UpdateItem fills the selected driver's
 * portrait, the player alias, the car logo, the skill values and a notifier shown when a general
 * skill is available for the profile's fragments. View invokes ShowLargeImage, which Album sets to
 * the canvas's skill-card view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class SkillGraphicsData
{
    public SkillType type;
    public Sprite image;
    public Color color;
}

public class SkillCard : AlbumItemUpdater
{

    public delegate void OnShowLargeImage();
    public OnShowLargeImage ShowLargeImage;

    [SerializeField]
    private SkillItem leftSkillItemPrefab;

    [SerializeField]
    private SkillItem rightSkillItemPrefab;

    [Header("Avatar")]
    [SerializeField]
    private Image avatar;
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image carBadge;

    [SerializeField]
    private GameObject skillNotifier;
    [SerializeField]
    private Transform notifierHolder;

    [Header("Skills")]
    [SerializeField]
    private GridLayoutGroup skillGroup;
    private SkillItem[] skillItems;

    GameObject LargeView;

    /// <summary>
    /// Row order for the skill grid. Its indexes match skillItems, so both arrays must stay the
    /// same length and order.
    /// </summary>
    [SerializeField]
    private SkillGraphicsData[] skillsgrahics = new SkillGraphicsData[]{

    new SkillGraphicsData(){type=SkillType.FuelConsumption},
    new SkillGraphicsData(){type=SkillType.RefuelSpeed},
    new SkillGraphicsData(){type=SkillType.Health},
    new SkillGraphicsData(){type=SkillType.RepairSpeed},
    new SkillGraphicsData(){type=SkillType.TireWear},
    new SkillGraphicsData(){type=SkillType.TireChangeSpeed},
    new SkillGraphicsData(){type=SkillType.Speed},
    new SkillGraphicsData(){type=SkillType.LaneChange}
    };

    void Awake()
    {
        var grid = skillGroup.transform;

		skillItems = new SkillItem[skillsgrahics.Length];
        for (int i = 0; i < skillsgrahics.Length; i++)
        {
			// Even indexes use the left prefab and odd indexes the right one. For example,
			// FuelConsumption at index 0 goes left and RefuelSpeed at index 1 goes right.
			SkillItem skillItem = Instantiate((i % 2 == 0) ? leftSkillItemPrefab : rightSkillItemPrefab, grid);
			skillItem.SkillIcon.sprite = skillsgrahics[i].image;

            var color = skillsgrahics[i].color;
            skillItem.SkillValue.color = color;
            skillItem.SkillIcon.color = color;
            skillItem.SkillValue.text = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(skillsgrahics[i].type) * 100.0f).ToString();

			skillItems[i] = skillItem;
        }
    }

    void Start()
    {
        UpdateItem();
    }

    public override void UpdateItem()
    {
        DriverTuning driver = (DriverTuning)TuningManager.Instance.GetSelectedDriverTuning();
        TeamCarsType type = TuningManager.Instance.GetCarsType(driver);

        avatar.sprite = driver.DriverImage;
        playerName.text = Profile.Instance.playerAlias;

        carBadge.sprite = TuningManager.Instance.GetCarLogo(type);

        var skillAvailable = TuningManager.Instance.IsGeneralSkillAvailable((int)Profile.Instance.Fragment);
        skillNotifier.SetActive(skillAvailable);

        if (skillAvailable)
        {
            // Undoes the card's own scale on the notifier so it keeps its size. A card scaled to
            // 0.5 gives the holder a scale of 2, and z is left as it is.
            notifierHolder.localScale = new Vector3(1 / transform.localScale.x, 1 / transform.localScale.y,
                            transform.localScale.z);
        }

        for (int i = 0; i < skillsgrahics.Length; i++)
        {
			var skillValue = Mathf.RoundToInt(TuningManager.Instance.GetGeneralSkillValue(skillsgrahics[i].type) * 100.0f);
			// Values are fractions rounded to whole percent, so 0.034 shows as "3". A zero value
			// shows "+".
			skillItems[i].SkillValue.text = (skillValue == 0) ? "+" : skillValue.ToString();
        }
    }


    public void View()
    {
        if (ShowLargeImage != null)
        {
            ShowLargeImage();
        }
    }

}
