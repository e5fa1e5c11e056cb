/*
 * Data-only component holding a relative position and target, a time stamp and a shake flag.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour {

	public Vector3 relativePosition;
	public Vector3 relativeTarget;
	public float timeStamp;
	public bool shake = false;
	
}
