/*
 * Describes a popup to build: its texts, an optional currency icon and prize, a visual type,
 * whether texts are localized, and its button callbacks.
 */
using UnityEngine;
using UnityEngine.UI;


public enum PopupType { Default, CoinIsOut, AskCoins, AskMoney, AskLife, AskLifeNotLocalized, Wondering, Happy, Map }


public class PopupCanvasDesc
{
    public string title;
    public string description;
    public string positiveButtonText;

    public eCurrency currencyIcon = eCurrency.None;
    public int prize;
    public PopupType type = PopupType.Default;
    public bool localize = true;

    public PositiveEventDelegate positiveEvent;
    public NegativeEventDelegate negativeEvent;
}
