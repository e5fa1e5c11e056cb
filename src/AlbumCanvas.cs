/*
 * Switches an album screen between three views, showing one at a time: the grid of albumObjects, a
 * large skill card, and a large album item. Each enlarged view adds OnShowAlbum to CanvasManager's
 * escapeDelegates, so escape returns to the grid, and OnShowAlbum removes that entry again.
 * BackToMenu stays registered for escape while the canvas is enabled. Leaving through BackToMenu
 * or ShowOptions destroys this canvas through CanvasManager and creates the next screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AlbumCanvas : MonoBehaviour
{
    [SerializeField]
    private SkillCardLarge largeSkillCard;
    public SkillCardLarge LargeSkillCard
    {
        get { return largeSkillCard; }
    }

    [SerializeField]
    private AlbumItem largeAlbumItem;
    public AlbumItem LargeAlbumItem
    {
        get { return largeAlbumItem; }
    }

    [Space(8)]
    [SerializeField]
    private GameObject[] albumObjects;

    /// <summary>
    /// Starts in the grid view and wires the large card's back button to OnShowAlbum, so both that
    /// button and escape lead back to the grid.
    /// </summary>
    void Awake()
    {
        foreach (GameObject albumObject in albumObjects)
        {
            albumObject.SetActive(true);
        }

        largeSkillCard.gameObject.SetActive(false);
        largeSkillCard.backButton.onClick.AddListener(OnShowAlbum);

        largeAlbumItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Paired with OnDisable, so BackToMenu sits in escapeDelegates only while this canvas is
    /// active; headerCanvas is checked first because it may be unset.
    /// </summary>
    void OnEnable()
    {
        CanvasManager.Instance.escapeDelegates.Add(BackToMenu);

        if(CanvasManager.Instance.headerCanvas)
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.fragment);
    }

    void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(BackToMenu);
    }

    /// <summary>
    /// Puts back the menu mode saved in MainMenuCanvas.lastMenuMode and clears the header's
    /// currency display before rebuilding the main menu.
    /// </summary>
    public void BackToMenu()
    {
        if (CanvasManager.Instance.headerCanvas)
            CanvasManager.Instance.headerCanvas.SetCurrencMode(CurrencyMode.none);

        MainMenuCanvas.menuMode = MainMenuCanvas.lastMenuMode;
        CanvasManager.Instance.DestroyAlbumCanvas();
        CanvasManager.Instance.CreateMainMenuCanvas();
        CanvasManager.Instance.EnableMenu3d(true);
    }

    /// <summary>
    /// Here the options canvas is created before this one is destroyed, the reverse of BackToMenu's
    /// order.
    /// </summary>
    public void ShowOptions()
    {
        CanvasManager.Instance.CreateOptionsCanvas();
        CanvasManager.Instance.DestroyAlbumCanvas();
        CanvasManager.Instance.EnableMenu3d(false);
    }

    public void OnShowSkillCard()
    {
        foreach (GameObject albumObject in albumObjects)
        {
            albumObject.SetActive(false);
        }

        largeSkillCard.gameObject.SetActive(true);

        largeAlbumItem.gameObject.SetActive(false);

        // Each call adds one more OnShowAlbum entry, and each OnShowAlbum call removes one.
        CanvasManager.Instance.escapeDelegates.Add(OnShowAlbum);
    }

    public void OnShowAlbum()
    {
        foreach (GameObject albumObject in albumObjects)
        {
            albumObject.SetActive(true);
        }

        largeSkillCard.gameObject.SetActive(false);

        largeAlbumItem.gameObject.SetActive(false);

        CanvasManager.Instance.escapeDelegates.Remove(OnShowAlbum);
    }

    /// <summary>
    /// Loads the given tuning into the large album item and sets Objectives.cardWatched when an
    /// Objectives instance exists.
    /// </summary>
    public void OnShowLargeItem (BaseTuning tuning)
    {
        foreach (GameObject albumObject in albumObjects)
        {
            albumObject.SetActive(false);
        }

        largeSkillCard.gameObject.SetActive(false);

        largeAlbumItem.Tuning = tuning;
        largeAlbumItem.gameObject.SetActive(true);

        CanvasManager.Instance.escapeDelegates.Add(OnShowAlbum);

        if (Objectives.Instance != null)
            Objectives.Instance.cardWatched = true;
    }
}
