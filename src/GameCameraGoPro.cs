/*
 * Camera that mounts instead of turning: on the first Look it parents itself to the car's spline
 * object, sets a 0.1 near clip, and takes a random mount point's local pose, or a fixed fallback
 * pose when there are none. Later frames leave it riding with the car.
 */
using UnityEngine;

public class GameCameraGoPro : GameCamera {
	
	private Transform mountParent;
	
	protected override void Look() {
		if(!mountParent) {
			SplineCar sp = GameMode.Instance.car.GetComponent<SplineCar>();
			mountParent = sp.getObject().transform;
			transform.parent = mountParent;
			cam.nearClipPlane = 0.1f;
			if(sp.cameraMountPoints.Count > 0) {
				int rnd = Random.Range(0, sp.cameraMountPoints.Count);
				transform.localPosition = sp.cameraMountPoints[rnd].localPosition;
				transform.localRotation = sp.cameraMountPoints[rnd].localRotation;
			} else {
				transform.localPosition = new Vector3(0.5f, 1.1f, -2.4f);
				transform.localRotation = Quaternion.Euler(0, 15, 0);
			}
		}
	}
	
}
