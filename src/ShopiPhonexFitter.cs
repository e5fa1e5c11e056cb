/*
 * On iPhone X only, rescales each child's width at Awake. With swapRatio off, a 200x100 child gets
 * ratio 0.5 and becomes 100x100, a square.
 */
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
				RectTransform child = transform.GetChild (i).GetComponent<RectTransform> ();
				float ratio = swapRatio ? child.sizeDelta.x / child.sizeDelta.y : child.sizeDelta.y / child.sizeDelta.x;
				child.sizeDelta = new Vector2 (child.sizeDelta.x * ratio, child.sizeDelta.y);
			}
		}
	}
}
