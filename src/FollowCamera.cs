using UnityEngine;

/// <summary>
/// A camera that glides from relativeCoordinates to relativeCoordinatesTo around its target over
/// time seconds: offsets in the target's own frame, or plain world offsets with WorldSpace. With
/// rayCast the offset's height counts from the ground below the camera.
/// </summary>
public class FollowCamera : GameCamera {
	public bool move;
	public bool WorldSpace;
	public bool rayCast;
	public eLookDirection lookDirection;
	public Vector3 relativeCoordinates;
	public Vector3 relativeCoordinatesTo;
	public float time;

	protected override void Move() {
		if(!move || !target)
			return;

		Vector3 offset = Vector3.Lerp(relativeCoordinates, relativeCoordinatesTo, time > 0 ? timer / time : 1f);
		Vector3 position = WorldSpace ? target.position + offset : target.TransformPoint(offset);
		RaycastHit hit;
		if(rayCast && Physics.Raycast(position + Vector3.up * 10f, -Vector3.up, out hit, 100, 1 << LayerMask.NameToLayer("GroundForRay")))
			position.y = hit.point.y + offset.y;
		transform.position = position;
	}

	/// <summary>
	/// eLD_Nothing keeps the direction the camera had when it was activated.
	/// </summary>
	protected override void Look() {
		if(lookDirection != eLookDirection.eLD_Nothing)
			base.Look();
	}
}
