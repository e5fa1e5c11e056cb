using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (HorizontalLayoutGroup))]
public class ShopiPhonexFitter : MonoBehaviour
{
	[SerializeField]
	private bool swapRatio;
	private void Awake ()
	{
		if (iPhoneXFix.IsiPhoneX)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				RectTransform tmpChildTransform = transform.GetChild (i).GetComponent<RectTransform> ();
				// With swapRatio off, the width becomes equal to the height (100x200 becomes
				// 200x200). With it on, a 200x100 child becomes 400x100.
				float ratio = swapRatio ? tmpChildTransform.sizeDelta.x / tmpChildTransform.sizeDelta.y : tmpChildTransform.sizeDelta.y / tmpChildTransform.sizeDelta.x;
				tmpChildTransform.sizeDelta = new Vector2 (tmpChildTransform.sizeDelta.x * ratio, tmpChildTransform.sizeDelta.y);
			}
		}
	}
}
