/*
 * Serializable data for road signs. ChildSign and RoadSign hold offsets, distances and state for
 * the inspector, and AccidentSign exposes its child signs and animator.
 */
using System;
using UnityEngine;

[Serializable]
public class ChildSign
{
	public Transform childSign;
	public float YOffset;
	public float signDist = 3;
}

[Serializable]
public class RoadSign
{
	[HideInInspector]
	public AccidentSign _sign;
	[HideInInspector]
	public Animator anim;

	public RoadSignState state;
	public float signDist = 3;
	public float signXOffset = 3;
	public float signYOffset = .3f;

}
public class AccidentSign : MonoBehaviour
{
	public ChildSign[] childSigns;

	public Animator anim;
}
