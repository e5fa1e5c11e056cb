/*
 * Scrolls a ScrollRect's content horizontally so a chosen child ends up centred in the viewport.
 * SnapTo only queues the target; the next Update measures the destination and then interpolates
 * the anchored position over lerpTime seconds, with IsSelecting true while moving.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollToCenter : MonoBehaviour {
	private ScrollRect scroll;
	private RectTransform scrollTransform;

	public RectTransform viewPortTrarsform;
	private bool snaping = false;
	private float lerpTime = 0.1f;
	private float currentTime = 0;
	private Vector2 startpos;
	private Vector2 centerpos;
	private RectTransform target;

    private bool selecting;

    private void Awake()
    {
        scroll = GetComponent<ScrollRect>();
        scrollTransform = scroll.content.GetComponent<RectTransform>();
    }

    public void SnapTo(RectTransform target)
    {
      
        // A new target is ignored while a snap is running, so an animation in progress is never
        // retargeted.
        if(!snaping)
           this.target = target;
    }

    public void ResetPosition()
    {
        scroll.velocity = Vector2.zero;
        scrollTransform.anchoredPosition = Vector2.zero;
    }

    void Update()
    {
        if(target != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollTransform);
            currentTime = 0;
            startpos = scrollTransform.anchoredPosition;
            // Offset of the content origin from the target in scroll space, shifted by half the
            // viewport width so the target lands mid-viewport; vertical movement is pinned to
            // zero.
            centerpos = (Vector2)scroll.transform.InverseTransformPoint(scrollTransform.position)
            - (Vector2)scroll.transform.InverseTransformPoint(target.position);
            centerpos.x += viewPortTrarsform.rect.width / 2;
            centerpos.y = 0;   
            target = null;
            snaping = true;
        }
        if (snaping && currentTime <= lerpTime)
        {
            float t = currentTime / lerpTime;
            scrollTransform.anchoredPosition = Vector3.Lerp(startpos, centerpos, t);
            // Unscaled time keeps the snap moving even when the game's time scale is changed.
            currentTime += Time.unscaledDeltaTime;
            selecting = true;
        }
        else if (snaping)
        {
            // Writing the exact destination on the last frame makes sure the target ends precisely
            // centred.
            scrollTransform.anchoredPosition = centerpos;
            snaping = false;
            selecting = false;
        }
    }

    public bool IsSelecting()
    {
        return selecting;
    }
}
