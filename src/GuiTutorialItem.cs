/*
 * Marks a UI element as one tutorial step for a single menu. While enabled it sits in
 * GuiTutorialManager's static item list. The manager reads its menu, its text keys, its infobox
 * position slot and its ordering index from here.
 */
using UnityEngine;

public class GuiTutorialItem : MonoBehaviour
{
  [SerializeField()]
  private mainMenuState selfMenu;
  [SerializeField()]
  private string[] tutorialText;
  [SerializeField()]
  [Range(0, 4)]
  private int pos;
  [SerializeField()]
  private int index;

  public mainMenuState Selfmenu
  {
    get
    {
      return selfMenu;
    }
  }

  public string[] TutorialText
  {
    get
    {
      return tutorialText;
    }
  }

  public int PositionID
  {
    get
    {
      return pos;
    }
  }

  public int Index
  {
    get
    {
      return index;
    }
  }

  private void OnEnable()
  {
    GuiTutorialManager.AddGuiItem(this);
  }

  private void OnDisable()
  {
    GuiTutorialManager.RemoveGuiItem(this);
  }

  public void SetSelfMenu(mainMenuState menu)
  {
    selfMenu = menu;
  }

  /// <summary>
  /// Overwrites an existing slot only, so index must lie within the serialized array's length.
  /// </summary>
  public void SetTutorialText(string text, int index = 0)
  {
    tutorialText[index] = text;
  }
}
