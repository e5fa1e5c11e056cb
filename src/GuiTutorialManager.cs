/*
 * Runs a step-by-step overlay that lifts each tutorial item of the current menu into a container
 * and shows its localized text in an infobox. ShowTutorial filters the static registry of enabled
 * items by MainMenuCanvas.menuMode, sorts them by Index and lifts the first one. NextElem then
 * walks through each item's text entries, puts the item back on its saved transform and moves on
 * to the next item. TransformData snapshots a transform so that SetFromTransformData can restore
 * it. A second SetTutorialInfobox overload shows free-form messages without moving any item, and
 * visibility fades by alpha in LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TransformData
{
    private Vector3 localPosition;
    private Quaternion localRotation;
    private Vector3 localScale;
    private Transform parent;

    public Vector3 LocalPosition
    {
      get { return localPosition; }
    }

    public Quaternion LocalRotation
    {
      get { return localRotation; }
    }

    public Vector3 LocalScale
    {
      get { return localScale; }
    }

    public Transform Parent
    {
      get { return parent; }
    }

    /// <summary>
    /// Copies the four values at the moment of conversion, so later changes to the transform leave
    /// the snapshot as it was. Assigning item.transform to a TransformData field goes through here.
    /// </summary>
    public static implicit operator TransformData(Transform transform)
    {
        var transformData = new TransformData{
            localPosition = transform.localPosition,
            localRotation = transform.localRotation,
            localScale    = transform.localScale,
            parent        = transform.parent
        };

        return transformData;
    }
}

public static class Extension
{
  public static void SetFromTransformData(this Transform source, TransformData data)
  {
    // Reparents first, because SetParent with its default keeps the world position and rewrites
    // the local values. The three local values written next then take effect under the restored
    // parent.
    source.SetParent(data.Parent);
    source.localPosition = data.LocalPosition;
    source.localRotation = data.LocalRotation;
    source.localScale = data.LocalScale;
  }
}

public class GuiTutorialManager : MonoBehaviour
{
    [SerializeField()]
    private Transform[] Positions;
    [SerializeField()]
    private Text InfoText;
    [SerializeField()]
    private Text EventText;
    [SerializeField()]
    private GameObject InfoBox;
    [SerializeField()]
    private GameObject TutorialFade;
    [SerializeField()]
    private Transform Container;
    [SerializeField()]
    private GameObject nextItem;

    [SerializeField()]
    private GameObject skipTutorialButton;
    [SerializeField()]
    private Text skipTutorialText;

    /// <summary>
    /// Position in menuItems of the item currently lifted into Container.
    /// </summary>
    private int elemIndex;
    /// <summary>
    /// Saved transform of that item, restored before moving on or closing.
    /// </summary>
    private TransformData elemTransform;
    [SerializeField()]
    private Text headerText;
    private bool origMuteSFX;
        
    /// <summary>
    /// Which entry of the current item's TutorialText is shown. It goes back to 0 once an item's
    /// texts run out.
    /// </summary>
    private int textId;

    /// <summary>
    /// Filled lazily by Fade from InfoBox's children.
    /// </summary>
    UnityEngine.UI.Image[] images;
    
    /// <summary>
    /// Current alpha of the infobox images; fadeto is the target, 0 or 1.
    /// </summary>
    private float fade;
    private float fadeto;

    /// <summary>
    /// Showing mutes effects and activates the overlay pieces before fading in. Hiding sets the
    /// effects mute from the profile volume, starts a fade-out and leaves deactivation to
    /// LateUpdate.
    /// </summary>
    private void SetTutorial(bool visible)
    {
      if (visible)
      {
        origMuteSFX = SoundManager.sfxMuted;

        SoundManager.muteSFX(true);
        TutorialFade.SetActive(true);
        nextItem.SetActive(true);
        InfoBox.SetActive(true);
        if (!gameObject.activeSelf)
          gameObject.SetActive(true);

        StartFadeTo(1);
      }
      else
      {
        // Volume 0.5 gives mute true; volume 0.6 gives false.
        bool mute = Profile.Instance.effect_volume > 0.5f ? false : true;

        SoundManager.muteSFX(mute);

        skipTutorialButton.SetActive(false);

        StartFadeTo(0);
      }
    }
    /// <summary>
    /// Static, so every enabled GuiTutorialItem registers here through its OnEnable and OnDisable,
    /// whichever manager later reads it.
    /// </summary>
    private static List<GuiTutorialItem> tutorialItems = new List<GuiTutorialItem>();
    /// <summary>
    /// Items of the menu being explained, rebuilt on each ShowTutorial call.
    /// </summary>
    private static List<GuiTutorialItem> menuItems = new List<GuiTutorialItem>();
    
    public static void AddGuiItem(GuiTutorialItem guiItem)
    {
    

      tutorialItems.Add(guiItem);
    }

    public static void RemoveGuiItem(GuiTutorialItem guiItem)
    {

      tutorialItems.Remove(guiItem);
    }

    public void ShowTutorial()
    {

      CanvasManager.Instance.EnableGuiTutorialCanvas(true);
      menuItems.Clear();

      // Menu modes without a case keep the previous header text.
      switch (MainMenuCanvas.menuMode)
      {
          case mainMenuState.main:
              headerText.text = "Main Menu";
              break;
          case mainMenuState.tracks:
              headerText.text = "Challenge Mode";
              break;
          case mainMenuState.album:
              headerText.text = "Album";
              break;
          case mainMenuState.shop:
              headerText.text = "Shop";
              break;
          case mainMenuState.mission:
              headerText.text = "Career mode";
              break;
          case mainMenuState.activities:
              headerText.text = "Activities";
              break;
          case mainMenuState.eventmode:
              headerText.text = "Event game mode";
              break;
          case mainMenuState.game:
              headerText.text = "Card game";
              break;
          case mainMenuState.trailer:
              headerText.text = "Trailer";
              break;
          case mainMenuState.avatar:
              headerText.text = "Avatar selector";
              break;
          case mainMenuState.ranking:
              headerText.text = "Leaderboard";
              break;
          case mainMenuState.goals:
              headerText.text = "Achievements";
              break;
      }
      for (int i = 0; i < tutorialItems.Count; i++)
      {
        if (tutorialItems[i].Selfmenu == MainMenuCanvas.menuMode)
        {
          menuItems.Add(tutorialItems[i]);
        }
      }

      // Steps follow Index. List.Sort is unstable, so items with equal Index have no fixed order.
      menuItems.Sort((x, y) => x.Index.CompareTo(y.Index));


      if (menuItems.Count > 0)
      {
        elemIndex = 0;
        SetTutorial(true);

        GuiTutorialItem item = menuItems[elemIndex];
        // The snapshot is taken before reparenting so parent, position and scale can be restored
        // later. Its local scale is reapplied after SetParent has changed it.
        elemTransform = item.transform;

        SetTutorialInfobox(item, textId);

        // Placing Container at the item's world position and then zeroing the item's local
        // position keeps the item visually where it was while it is drawn inside the overlay.
        Container.transform.position = item.transform.position;
        item.transform.SetParent(Container.transform);
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = elemTransform.LocalScale;
      }

      SoundManager.Play(SfxArrayEnum.TutorialPopUP);


      // Escape advances the tutorial like a tap. It is removed again after the last step. A menu
      // with no items has nothing to step, so the overlay closes at once.
      if (menuItems.Count > 0) CanvasManager.Instance.escapeDelegates.Add(NextElem);
      else CanvasManager.Instance.EnableGuiTutorialCanvas(false);
    }

    /// <summary>
    /// Advances one step. Example with two items holding 2 and 1 texts: ShowTutorial shows item0
    /// text0. The first call shows item0 text1, the second restores item0 and shows item1 text0,
    /// and the third restores item1, hides the overlay and unhooks Escape.
    /// </summary>
    public void NextElem()
    {

      GuiTutorialItem item = menuItems[elemIndex];

      if (textId + 1 < item.TutorialText.Length)
      {
        textId++;
        SetTutorialInfobox(item, textId);
      }
      else
      {
        textId = 0;
        if (elemIndex + 1 < menuItems.Count)
        {
          item.transform.SetFromTransformData(elemTransform);

          elemIndex++;
          item = menuItems[elemIndex];
          elemTransform = item.transform;
          
          SetTutorialInfobox(item, textId);

          Container.transform.position = item.transform.position;
          item.transform.SetParent(Container.transform);
          item.transform.localPosition = Vector3.zero;
          item.transform.localScale = elemTransform.LocalScale;
        }
        else
        {
          item.transform.SetFromTransformData(elemTransform);

          SetTutorial(false);
          CanvasManager.Instance.escapeDelegates.Remove(NextElem);
          CanvasManager.Instance.EnableGuiTutorialCanvas(false);
        }
      }

      SoundManager.Play(SfxArrayEnum.TutorialPopUP);

    }

    private void SetTutorialInfobox(GuiTutorialItem item, int textIndex)
    {

      InfoText.text = Localization.GetString(item.TutorialText[textIndex]);
      // PositionID selects one of the Positions anchors, and the infobox takes that anchor's local
      // position.
      InfoBox.transform.localPosition = Positions[item.PositionID].localPosition;
    }

    /// <summary>
    /// An empty text hides the overlay. Otherwise it shows the infobox without the dark fade or the
    /// next-item indicator, and the text also passes through Localization.SetString with userID.
    /// The skip button is only switched on here; SetTutorial(false) and SkipTutorials turn it off.
    /// </summary>
    public void SetTutorialInfobox(string text, string userID, int locationID = 0, string tutorialEvent = "TAP TO CONTINUE", bool showSkipTutorialButton = false)
    {

      if (text != string.Empty)
      {
        SetTutorial(true);
        // SetTutorial(true) activates the fade, so it is switched back off straight away.
        TutorialFade.SetActive(false);

        InfoText.text = text;
        Localization.SetString(InfoText, text, userID);

        EventText.text = tutorialEvent;
        InfoBox.transform.localPosition = Positions[locationID].localPosition;
        nextItem.SetActive(false);
        headerText.text = "Rush Tutorial";

        if (showSkipTutorialButton)
        {
          skipTutorialButton.SetActive(showSkipTutorialButton);
          skipTutorialText.text = Localization.GetString("Tutorial::SkipTutorial");
        }
      }
      else
        SetTutorial(false);
    }

    /// <summary>
    /// Hides HUD tutorial elements when a TutorialHider is present, destroys the in-game tutorial
    /// canvas and marks the tutorial complete in the profile. It calls car.NoDamage() only while a
    /// GameMode exists and the car is not in the pit.
    /// </summary>
    public void SkipTutorials()
    {
        if (CanvasManager.Instance.HudCanvas && 
            CanvasManager.Instance.HudCanvas.GetComponent<TutorialHider>())
            CanvasManager.Instance.HudCanvas.GetComponent<TutorialHider>().Hide();

        skipTutorialButton.SetActive(false);
        CanvasManager.Instance.DestroyIngameTutorialCanvas();
        Profile.Instance.CompleteTutorial();

        if (GameMode.Instance && !GameMode.Instance.splinecar.InPit())
        {
            GameMode.Instance.car.NoDamage();
        }
    }

    void StartFadeTo(float value)
    {

      fadeto = value;
    }


    /// <summary>
    /// Changes only the alpha of each Image under InfoBox. The list is gathered once, so images
    /// added later are not faded.
    /// </summary>
    void Fade(float percent)
    {
      

      if (images == null)
        images = InfoBox.GetComponentsInChildren<UnityEngine.UI.Image>();

      for (int i = 0; i < images.Length; i++)
      {
        Color c = images[i].color;

        images[i].color = new Color(c.r, c.g, c.b, percent);
      }
    }

    /// <summary>
    /// Moves fade toward fadeto by one unit per unscaled second, so a full fade lasts one second
    /// and still runs when timeScale is zero. On overshoot the sign flips and fade snaps to the
    /// target. Example: fade 0.9, target 1 and delta 0.2 give 1.1, the sign flips and fade becomes
    /// 1.
    /// </summary>
    void LateUpdate()
    {
      if (fade != fadeto)
      {
        float sign = Mathf.Sign(fadeto - fade);
        fade += sign * Time.unscaledDeltaTime;

        if (sign != Mathf.Sign(fadeto - fade))
        {
          fade = fadeto;
          // The overlay pieces are deactivated only after a fade-out has fully completed.
          if (fade == 0)
          {
            TutorialFade.SetActive(false);
            nextItem.SetActive(false);
            InfoBox.SetActive(false);
          }
        }

        Fade(fade);
      }
    }

    /// <summary>
    /// Adds an empty handler to escapeDelegates while enabled; OnDisable removes the same handler.
    /// </summary>
    private void OnEnable()
    {

      CanvasManager.Instance.escapeDelegates.Add(DoNothing);
    }

    /// <summary>
    /// Resets fade so the next show starts transparent, and restores the effects mute as
    /// SetTutorial(false) does.
    /// </summary>
    private void OnDisable()
    {

      CanvasManager.Instance.escapeDelegates.Remove(DoNothing);
      fade = fadeto = 0;

      bool mute = Profile.Instance.effect_volume > 0.5f ? false : true;
      SoundManager.muteSFX(mute);
    }

    private void DoNothing()
    {

    }

}
