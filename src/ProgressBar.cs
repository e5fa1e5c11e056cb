using UnityEngine;

/// <summary>
/// A bar whose fill is progressTransform's x scale: CurrentValue / MaxValue, clamped to 0..1.
/// Setting either value redraws it.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    protected RectTransform progressTransform;
    [SerializeField]
    protected float currenValue;
    [SerializeField]
    protected float maxValue = 1f;

    public virtual float CurrentValue
    {
        get { return currenValue; }
        set
        {
            currenValue = value;
            OnValidate();
        }
    }

    public virtual float MaxValue
    {
        get { return maxValue; }
        set
        {
            maxValue = value;
            OnValidate();
        }
    }

    protected void OnValidate()
    {
        UpdateProgress();
    }

    protected virtual void UpdateProgress()
    {
        float ratio = maxValue > 0f ? Mathf.Clamp01(currenValue / maxValue) : 0f;
        progressTransform.localScale = new Vector3(ratio, 1f, 1f);
    }
}
