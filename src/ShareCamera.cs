using UnityEngine;

/// <summary>
/// The camera for the results screenshot. It keeps the offset from the car that CameraManager gave
/// it, turned by rotation (radians) about the vertical, and faces the car.
/// </summary>
public class ShareCamera : GameCamera {
	public float rotation;

	private Vector3 offset;
	private bool placed;

	/// <summary>
	/// Places the camera and returns how far the view from the car towards it is clear of ground.
	/// </summary>
	public float SetCamera() {
		Vector3 car = GameMode.Instance.splinecar.getObject().transform.position + Vector3.up;
		if(!placed) {
			offset = transform.position - car;
			placed = true;
		}
		Vector3 toCamera = Quaternion.AngleAxis(rotation * Mathf.Rad2Deg, Vector3.up) * offset;
		RaycastHit hit;
		float clear = Physics.Raycast(car, toCamera.normalized, out hit, toCamera.magnitude, 1 << LayerMask.NameToLayer("GroundForRay")) ? hit.distance : toCamera.magnitude;
		transform.position = car + toCamera;
		transform.rotation = Quaternion.LookRotation(-toCamera);
		return clear;
	}
}
