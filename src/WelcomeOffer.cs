/*
 * Start and Update are empty, so the component does nothing at runtime.
 */
using UnityEngine;

public class WelcomeOffer : MonoBehaviour
{
	void Start ()
	{
	}

	void Update ()
	{
	}
}
