/*
 * Blinks the lens flare, or the Renderer when isFlare is false, on for onTime and off for offTime
 * seconds. Because elapsed starts at −startDelay, the first switch on comes startDelay + offTime
 * seconds after Start.
 */
using UnityEngine;

public class FlashLight : callbackOnDestroy {
	public float onTime = 1f;
	public float offTime = 1f;
	public float startDelay = 0f;
	bool isON;
	float elapsed;
	public bool isFlare = true;
	LensFlare flare;

	void Start () {
		elapsed = -startDelay;
		flare = GetComponent<LensFlare>();
	}

	// Update is called once per frame
	void Update() {
		elapsed += Time.deltaTime;

		if (isON && elapsed > onTime) {
			elapsed = 0f;
			isON = false;

			if (isFlare) {
				flare.enabled = false;
			} else {
				GetComponent<Renderer>().enabled = false;
			}
		}

		if (!isON && elapsed > offTime) {
			elapsed = 0f;
			isON = true;

			if (isFlare) {
				flare.enabled = true;
			} else {
				GetComponent<Renderer>().enabled = true;
			}
		}
	}
}
