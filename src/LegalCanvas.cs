/*
 * Slowly auto-scrolls the legal text from top to bottom, wrapping back to the top, and pauses
 * while the user drags it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegalCanvas : MonoBehaviour {

    float normalizedPosition = 0;
    public ScrollRect scrollable;
    float scrollSpeed = 0.002f;
    bool canMove = true;

	// Use this for initialization
	void Start () {
        normalizedPosition = 1;
	}

    // Update is called once per frame
    void Update () {
        if (canMove)
        {
            // At 0.002 normalized units per second, a full pass from 1 to 0 takes 500 seconds;
            // once below 0, the view jumps back to 1.
            normalizedPosition -=  scrollSpeed * Time.deltaTime;
            if (normalizedPosition < 0)
            {
                normalizedPosition = 1;
            }
            scrollable.verticalNormalizedPosition = normalizedPosition;
        }
	
	}

    public void BackButton()
    {
        CanvasManager.Instance.DestroyLegalCanvas();
        CanvasManager.Instance.CreateOptionsCanvas();
    }

    public void OnBeginDrag()
    {
        canMove = false;
    }

    public void OnEndDrag()
    {
        // Scrolling resumes from where the drag left the view instead of jumping back.
        normalizedPosition = scrollable.verticalNormalizedPosition;
        canMove = true;
    }
}
