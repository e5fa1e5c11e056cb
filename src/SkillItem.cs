/*
 * Holds one skill row's icon and value text, exposed read-only so SkillCard can set the sprite,
 * color and number.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillItem : MonoBehaviour {

	[SerializeField]
	private Image skill_icon;
	[SerializeField]
	private Text skill_value;

    public Image SkillIcon
    {
        get
        {
            return skill_icon;
        }
    }

    public Text SkillValue
    {
        get
        {
            return skill_value;
        }
    }

}
