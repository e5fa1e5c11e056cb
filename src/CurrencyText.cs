/*
 * Holds the game object, text label and TextCounter for one currency display.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyText
{
    public GameObject currencyObject;
    public Text currencyText;
    public TextCounter counter;
}
