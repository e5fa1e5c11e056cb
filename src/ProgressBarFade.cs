/*
 * ProgressBar whose CurrentValue setter animates toward a new value with a coroutine when
 * FadeInTime is positive, and otherwise sets it at once. The first assignment animates from zero
 * and later ones from the present value. Dropping to zero fills to 1 and then clears, raising
 * OnFinishedProgress.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class ProgressBarFade : ProgressBar
{
  [SerializeField()]
  private float FadeInTime = -1;
  [SerializeField()]
  private float FadeInDelay = -1;
  [SerializeField()]
  private float FadeInDelayOnEnable = -1;
  
  private float orig;
  /// <summary>
  /// False until the first CurrentValue assignment; it decides whether an animation starts from 0
  /// or from the present value.
  /// </summary>
  private bool _onEnabled;
  private IEnumerator current;

  public RectEvent OnUpdeteProgress;
  public UnityEvent OnFinishedProgress;  

	public override float CurrentValue
	{
		get
		{
			return currenValue;
		}
		set
		{
      
      if (FadeInTime > 0 && value > 0)
			{
				if (_onEnabled)
				{
          orig = currenValue;
				}
				else
				{
          orig = 0;
				}				
				FadeIn(orig, value, FadeInDelay, false);
			}
			else if (FadeInTime > 0 && currenValue > 0 && value == 0 && _onEnabled)
			{
				orig = currenValue;
				FadeIn(orig, value, FadeInDelay, true);
			}
      else if (FadeInTime > 0 && value <= 0 && !_onEnabled)
      {
        currenValue = value;        
        OnValidate();
      }
      else
      {
        currenValue = value;
        OnValidate();
      }
                        
      if(!_onEnabled)
        _onEnabled = true;
            

		}
	}

  public override float MaxValue
  {
    get
    {
      return maxValue;
    }
    set
    {
      maxValue = value;
      OnValidate();
    }
  }

  /// <summary>
  /// Only one animation runs at a time. A new one stops the previous one wherever it is and starts
  /// from the orig passed in.
  /// </summary>
  void FadeIn(float orig, float newValue, float delay, bool nullOut)
	{
		if (current != null)
		{
			StopCoroutine(current);
		}

		current = IFeadIn(orig, newValue, delay, nullOut);
		StartCoroutine(current);
  }

	IEnumerator IFeadIn(float orig, float newValue, float delay, bool nullOut)
	{
    float elapsed = 0;

		if (delay > 0)
			yield return new WaitForSeconds(delay);

    if (nullOut)
      newValue = 1;

    // elapsed/FadeInTime can exceed 1 on the last frame; Mathf.Lerp clamps it, so the value ends
    // exactly at newValue.
    while (elapsed < FadeInTime)
    {
      elapsed += Time.deltaTime;
      
      currenValue = Mathf.Lerp(orig, newValue, elapsed / FadeInTime);
      OnValidate();

      yield return null;
    }

    if (nullOut)
    {
      currenValue = 0;
      OnValidate();

      if (OnFinishedProgress != null) OnFinishedProgress.Invoke();
    }
  }

  protected override void UpdateProgress()
  {
    base.UpdateProgress();

    // Listeners receive the bar's transform only while the value is above zero.
    if (OnUpdeteProgress != null && currenValue > 0) OnUpdeteProgress.Invoke(progressTransform);
  }
}
