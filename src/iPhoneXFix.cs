/*
 * On screens whose long side is more than twice the short side, this insets a container by 70
 * units at the top and 45 at the bottom. When the scaler matches width or height, it switches the
 * scaler to match on width alone.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class iPhoneXFix : MonoBehaviour
{
    private const float topOffest = 70f;
    private const float bottomOffest = 45f;

    [SerializeField]
    private RectTransform container;

    public static bool IsiPhoneX
    {
        get
        {
            int width = Screen.width;
            int height = Screen.height;
            // The check ignores orientation: 2436 by 1125 gives about 2.17 and qualifies, while
            // 1920 by 1080 gives 1.78 and does not.
            float ratio = height > width ? (float)height / width : (float)width / height;
            return ratio > 2f;
        }
    }

    void Awake()
    {
        if (container != null && IsiPhoneX)
        {
            var scaler = GetComponent<CanvasScaler>();
            if (scaler.screenMatchMode == CanvasScaler.ScreenMatchMode.MatchWidthOrHeight)
            {
                scaler.matchWidthOrHeight = 0f;
            }
            container.offsetMax = new Vector2(0f, -topOffest);
            container.offsetMin = new Vector2(0f, bottomOffest);
        }
    }
}
