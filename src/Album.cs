/*
 * Builds the card album and filters it. Awake registers the first Album as the shared instance and
 * caches the canvas and the scroll content. It then sizes the grid cells and creates the cards:
 * one skill card first, then an AlbumItem for every driver and paint job. Unlocked items come
 * before locked ones, and each group is sorted by tier. A change on either dropdown goes through
 * OnFilterChanged to Filter, which shows or hides children, stops the scroll, snaps it to the left
 * edge and rebuilds the layout. Start shows a tutorial the first time and saves that it was seen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Album : MonoBehaviour
{

    /// <summary>
    /// Only the first Album to wake is stored; Awake leaves an existing instance in place.
    /// </summary>
    static Album instance;

    [SerializeField]
    private SkillCard skillCardPrefab;

    [SerializeField]
    private AlbumItem albumItem;

    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Scale applied both to the grid cell size and spacing and to each created card, so the cards
    /// fit their cells.
    /// </summary>
    [SerializeField, Range(0,1)]
    private float cardShrink = 1;


    [SerializeField]
    private Vector2 cellSize;

    [SerializeField]
    private Vector2 spacing;

    [SerializeField,Header("Filter Items")]
    private Dropdown tierFilter;

    [SerializeField]
    private Dropdown cardtypeFilter;

    [SerializeField]
    public Sprite commonSprite;
    [SerializeField]
    public Sprite uncommonSprite;
    [SerializeField]
    public Sprite favoriteSprite;
    [SerializeField]
    public Sprite rareSprite;
    [SerializeField]
    public Sprite epicSprite;
    public Sprite fordLogo;
    [SerializeField]
    public Sprite toyotaLogo;
    [SerializeField]
    public Sprite chevroletLogo;

    /// <summary>
    /// The ScrollRect's content. It stays null until Awake, which is what OnValidate tests.
    /// </summary>
    RectTransform CardContainer;

    SkillCard skillCard;

    AlbumCanvas canvas;
    public AlbumCanvas Canvas
    {
        get
        {
            return canvas;
        }
    }

    public static Album Instance
    {
        get
        {
            return instance;
        }
    }

    void Start()
    {
        if (!Profile.Instance.tutorials[11])
        {
            ShowTutorial();
            Profile.Instance.tutorials[11] = true;
            SetupManager.Instance.SaveProfile();
        }
    }

    /// <summary>
    /// Editor edits of cardShrink, cellSize or spacing resize the grid live. Before Awake there is
    /// no container, so nothing is done.
    /// </summary>
    void OnValidate()
    {
        if (CardContainer != null)
        {
            InitCellParams();
        }
    }

    // Set once cardShrink has grown for iPhoneX, so a later OnValidate does not grow it again.
    bool iPhoneXShrink;

    /// <summary>
    /// On iPhoneX cardShrink grows by 32% (0.5 becomes 0.66), once, before the grid uses it.
    /// InitCards reuses the same value for card scale, so this must run first.
    /// </summary>
    void InitCellParams()
    {
        var gridLayout = CardContainer.GetComponent<GridLayoutGroup>();

        if (iPhoneXFix.IsiPhoneX && !iPhoneXShrink)
        {
            cardShrink *= 1.32f;
            iPhoneXShrink = true;
        }

        gridLayout.cellSize = cellSize * cardShrink;
        gridLayout.spacing = spacing * cardShrink;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

		// The canvas must be set before InitCards, which hooks the skill card's large view to it.
		canvas = GetComponentInParent<AlbumCanvas> ();
        CanvasManager.Instance.EnableMenu3d(false);

		// CardContainer must exist before InitCellParams and InitCards, which both use it.
		CardContainer = scrollRect.content;

        cardtypeFilter.onValueChanged.AddListener(delegate { OnFilterChanged(cardtypeFilter); });
        tierFilter.onValueChanged.AddListener(delegate { OnFilterChanged(tierFilter); });

        // Cell sizing runs before card creation because both read cardShrink after the iPhoneX
        // adjustment.
        InitCellParams();
        InitCards();
    }


    /// <summary>
    /// Refreshes every shown card when the album is shown. Awake has already created the cards, so
    /// this is also their first fill; a card a filter hides refreshes in its own OnEnable when shown.
    /// </summary>
    void OnEnable()
    {
        foreach (Transform t in CardContainer)
        {
            var updater = t.GetComponent<AlbumItemUpdater>();
            if (updater != null && t.gameObject.activeSelf)
            {
                updater.UpdateItem();
            }
        }
    }

    public void ShowTutorial()
    {
        CanvasManager.Instance.guiTutorialCanvas.ShowTutorial();
    }

    /// <summary>
    /// Cards are added as children in creation order, and the grid lays them out in that order. The
    /// skill card is therefore always first, followed by unlocked and then locked items.
    /// </summary>
    public void InitCards()
    {
        //player skill card
        var card = Instantiate(skillCardPrefab, CardContainer.transform);
        card.transform.localScale = new Vector2(cardShrink,cardShrink);
		// Tapping the skill card's view calls the canvas's OnShowSkillCard through this delegate.
		card.ShowLargeImage = new SkillCard.OnShowLargeImage (canvas.OnShowSkillCard);

        var unlocked = new List<BaseTuning>();
        var locked = new List<BaseTuning>();

        // Driver Cards
        foreach (BaseTuning item in TuningManager.Pilots)
        {
            if (TuningManager.Instance.ItemUnlocked(item))
            {
                unlocked.Add(item);
            }
            else
            {
                locked.Add(item);
            }
        }

        // Paintjobs
        foreach (BaseTuning item in TuningManager.PaintJobs)
        {
            if (TuningManager.Instance.ItemUnlocked(item))
            {
                unlocked.Add(item);
            }
            else
            {
                locked.Add(item);
            }
        }

        // Sorts ascending by tier, so tiers 3, 1, 2 become 1, 2, 3. List.Sort is not stable, so
        // items of equal tier may not keep their source order.
        unlocked.Sort((x, y) => x.Tier.CompareTo(y.Tier));
        locked.Sort((x, y) => x.Tier.CompareTo(y.Tier));

        for (var i = 0; i < unlocked.Count; i++)
        {
            CreateAlbumItem(unlocked[i]);
        }
        for (var i = 0; i < locked.Count; i++)
        {
            CreateAlbumItem(locked[i]);
        }
    }

    /// <summary>
    /// UnKnown type and tier 0 act as wildcards. Filter(Paint, 0) shows every paint job of any
    /// tier, and Filter(UnKnown, 2) shows all tier-2 items. A child without an AlbumItem or with a
    /// null Tuning keeps its current active state.
    /// </summary>
    public void Filter(eTuningType type, int tier)
    {
        foreach (Transform t in CardContainer)
        {
            var cardItem = t.GetComponent<AlbumItem>();

            if (cardItem != null && cardItem.Tuning != null)
            {
                var bt = cardItem.Tuning;

                if ((bt.Type == type || type == eTuningType.UnKnown) && ((bt.Tier == tier) || (tier == 0)))
                {
                    t.gameObject.SetActive(true);
                }
                else
                {
                    t.gameObject.SetActive(false);
                }

            }
        }
         // Stops any scroll momentum and returns the content to the left edge so the filtered list
         // starts from its first card.
         scrollRect.velocity = Vector2.zero;
        CardContainer.anchoredPosition = new Vector2(0, CardContainer.anchoredPosition.y);

        // Forces the grid to reposition at once after the active states changed, instead of
        // waiting for the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(CardContainer);
    }

    /// <summary>
    /// Shows an item only if its tuning has a nonzero value for the chosen skill. SkillType.All
    /// shows every item, and any other combination hides it.
    /// </summary>
    public void Filter(SkillType type)
    {
        foreach (Transform t in CardContainer)
        {
            var cardItem = t.GetComponent<AlbumItem>();

            if (cardItem != null)
            {
                if (type == SkillType.Speed && cardItem.Tuning.Speed != 0)
                {
                    t.gameObject.SetActive(true);
                }

                else if (type == SkillType.LaneChange && cardItem.Tuning.LaneChange != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.TireWear && cardItem.Tuning.TireWear != 0)
                {
                    t.gameObject.SetActive(true);
                }

                else if (type == SkillType.Health && cardItem.Tuning.Health != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.FuelConsumption && cardItem.Tuning.FuelConsumption != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.TireChangeSpeed && cardItem.Tuning.TireChangeSpeed != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.RepairSpeed && cardItem.Tuning.RepairSpeed != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.RefuelSpeed && cardItem.Tuning.RefuelSpeed != 0)
                {
                    t.gameObject.SetActive(true);
                }
                else if (type == SkillType.All)
                {
                    t.gameObject.SetActive(true);
                }
                else
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
        scrollRect.velocity = Vector2.zero;
        CardContainer.anchoredPosition = new Vector2(0, CardContainer.anchoredPosition.y);

        LayoutRebuilder.ForceRebuildLayoutImmediate(CardContainer);
    }

    /// <summary>
    /// Reads both dropdowns' current values whichever one fired. The tier dropdown's index is
    /// passed as the tier itself, so index 0 means all tiers. For example, card type 2 and tier
    /// index 3 call Filter(Paint, 3).
    /// </summary>
    public void OnFilterChanged(Dropdown ddown)
    {
        eTuningType type;

        switch (cardtypeFilter.value)
        {
            case 1:
                type = eTuningType.Pilot;
                break;
            case 2:
                type = eTuningType.Paint;
                break;
            default:
                type = eTuningType.UnKnown;
                break;
        }

        Filter(type, tierFilter.value);
    }

    /// <summary>
    /// The item's Tuning is assigned after Instantiate. If the prefab is active, its own OnEnable
    /// runs first with Tuning unset, and UpdateItem skips the card fields; Album.OnEnable fills
    /// them later.
    /// </summary>
    private void CreateAlbumItem(BaseTuning bt)
    {
        var item = Instantiate(albumItem, CardContainer.transform);
        item.transform.localScale = new Vector2(cardShrink, cardShrink);
        item.Tuning = bt;
    }
}
