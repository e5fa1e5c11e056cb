/*
 * Drives a row of filter buttons for an album, and the buttons act like a radio group that can
 * also be switched off. Start records each button's starting image color and wires its click to
 * OnButtonClick. A click on an unpressed button marks only that button as pressed, shows only its
 * selector, turns the other buttons white and filters the album by the button's skill type. A
 * click on the pressed button clears every selection, restores all colors and filters by
 * SkillType.All.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class FiterButtonInfo
{
    public Button button;
    public SkillType type;
    public Image selector;

    [HideInInspector]
    public Color defaultColor;
    [HideInInspector]
    public bool pressed;
}

public class AlbumFilterPanel : MonoBehaviour {

    [SerializeField]
    private Album album;
    [SerializeField]
    private FiterButtonInfo[] buttons;

	// Use this for initialization
	void Start () 
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // A fresh local per iteration gives each click lambda its own button info to capture.
            FiterButtonInfo info = buttons[i];
            info.defaultColor = (info.button).image.color;
            info.button.onClick.AddListener(() => OnButtonClick(info));
        }
	}

    public void OnButtonClick(FiterButtonInfo info)
    {
        if (!info.pressed)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                FiterButtonInfo b = buttons[i];
                if (b == info)
                {
                    b.pressed = true;
                    b.selector.enabled = true;
                    b.button.image.color = b.defaultColor;
                }
                else
                {
                    b.pressed = false;
                    b.selector.enabled = false;
                    b.button.image.color = Color.white;
                }
            }
            album.Filter(info.type);
        }
        else
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                FiterButtonInfo b = buttons[i];
                b.selector.enabled = false;
                b.pressed = false;
                b.button.image.color = b.defaultColor;
            }
            album.Filter(SkillType.All);
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
