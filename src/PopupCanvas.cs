/*
 * Wires a popup's buttons and the Escape key to caller callbacks. While enabled, NegativeEvent is
 * registered with the canvas manager's escape delegates, so Escape acts like the negative button.
 * Without a negative callback, cancelling closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupCanvas : MonoBehaviour
{

    [SerializeField]
    public Text title;
    [SerializeField]
    public Text descrription;
    [SerializeField]
    public Text positiveButtonText;
    [SerializeField]
    public Text prize;
    [SerializeField]
    public Image currenncy;
    [SerializeField]
    public Image itemImage;//for menu store
    [SerializeField]
    public Image faceImage;//for Map hint

    public bool answerPoup;

    public PositiveEventDelegate positiveEvent;
    public NegativeEventDelegate negativeEvent;
    public PositiveEventDelegateString positiveEventString;
    public string text;

    public Transform Container;

    public GameObject NegativeButton;

    public void Close()
    {
        CanvasManager.Instance.DestroyPopupCanvas();
    }

    

    public void OnEnable()
    {
        // Removed again in OnDisable, so a hidden popup stops answering Escape.
        CanvasManager.Instance.escapeDelegates.Add(NegativeEvent);
    }


    public void OnDisable()
    {
        CanvasManager.Instance.escapeDelegates.Remove(NegativeEvent);
    }

    public void PositiveEvent()
    {
        // Both positive callbacks may be set; the parameterless one runs first, then the string
        // one receives the stored text, which must be set beforehand.
        if (positiveEvent != null)
        {
            positiveEvent();
           
        }
        if (positiveEventString != null)
        {
            
            positiveEventString(text);
            
        }
    }

    public void NegativeEvent()
    {
        if (negativeEvent != null)
        {        
            negativeEvent();
        }
        else
            Close();       
    }
}
