/*
 * Holds inspector-assigned references to a road's shadow map texture and its sign, flare and pit
 * objects.
 */
using UnityEngine;

public class Road : MonoBehaviour {

	public Texture2D shadowMap;
	public GameObject sideSign;
	public GameObject fakeFlare;
	public GameObject pitStopObject;
	public GameObject pitEntranceObject;
	public GameObject pit;
	
	public void EnableFakeFlares(bool flaresEnabled){}

}
