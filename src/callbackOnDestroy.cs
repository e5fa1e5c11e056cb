/*
 * Raises EvtOnDestroy with this component as argument when Unity destroys it, if any handler is
 * subscribed.
 */
using UnityEngine;

public class callbackOnDestroy: MonoBehaviour {

    public event evtOnDestroy EvtOnDestroy;

    public delegate void evtOnDestroy(callbackOnDestroy referer);

    public virtual void OnDestroy()
    {
        if (EvtOnDestroy != null)
            EvtOnDestroy(this);      
    }
}
