/*
 * Each frame, turns every glow to face away from the main camera with its roll zeroed, and places
 * it offset units from its Start position along that facing.
 */
using System.Collections.Generic;
using UnityEngine;

public class NightGlowManager : MonoBehaviour
{
	public List<Transform> glows;
	public Camera cam;
	/// <summary>
	/// Indexed like glows and filled once in Start.
	/// </summary>
	List<Vector3> origPos;
	public float offset = 0.5f;
	void Start ()
	{
		origPos = new List<Vector3> ();
		for (int i = 0; i < glows.Count; i++)
		{
			origPos.Add (glows[i].position);
		}
		cam = Camera.main;
	}

	void UpdateGlows ()
	{
		if (glows.Count > 0 && cam != null)
		{
			for (int i = 0; i < glows.Count; i++)
			{
				if (glows[i] != null)
				{
					Quaternion rotation = Quaternion.LookRotation (glows[i].position - cam.transform.position);
					Vector3 angles = rotation.eulerAngles;

					glows[i].rotation = Quaternion.Euler (angles.x, angles.y, 0);
					glows[i].position = origPos[i] + glows[i].forward * offset;
				}
			}
		}
	}
	
	void Update ()
	{
		UpdateGlows ();
	}
}
