/*
 * Serializable camera and focus transforms with a Z-axis value and a field of view, 60 by default.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraSetUps
{
	public Transform cam;
	public Transform focus;
	public float axisZ;
	public float FOV = 60f;
}
