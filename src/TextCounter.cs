/*
 * Animates a displayed integer toward a target over lerpTime unscaled seconds, formatted with
 * group separators. Set jumps at once. Update restarts the count from the current value whenever
 * the target changes, and returns true while the number is still moving.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextCounter
{
  private string text;
  private int toValue;
  private int fromValue;
  private int currentValue;
  private float lerpTime;
  private float curentTime;
  
  public TextCounter(float lerptime)
  {
    lerpTime = lerptime;
    curentTime = 0;
    currentValue = fromValue = toValue = 0;
    text = currentValue.ToString("N0");
  }

  public string Text
  {
    get
    {
      return text;
    }
  }

  public string Set(int value)
  {
    curentTime = 0;
    currentValue = fromValue = toValue = value;
    text = currentValue.ToString("N0");
    return text;
  }


  public bool Update(int to)
  {
    if (toValue != to)
    {
      fromValue = currentValue;
      toValue = to;
      curentTime = 0;
    }

    if (currentValue != toValue)
    {
      // t is taken before time advances, so the first frame stays at fromValue. The int cast
      // truncates, so the target is reached only once t hits 1.
      float t = Mathf.Min(curentTime / lerpTime, 1);      
      curentTime += Time.unscaledDeltaTime;
      currentValue = (int)Mathf.Lerp(fromValue, toValue, t);
      text = currentValue.ToString("N0");
      
      return true;
    }

    return false;
  }

}
