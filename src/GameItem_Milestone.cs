/*
 * Milestone pickup: the first one reached moves the game from intro to ingame, and each one adds
 * its rounded change to the milestone count.
 */
using System.Collections;
using UnityEngine;

public class GameItem_Milestone : GameItem
{
	void Awake ()
	{

	}


	public override void action()
	{
		gameObject.SetActive(false);
		if (GameMode.Instance.state == GameMode.eState.intro )
		{
			GameMode.Instance.ChangeState( GameMode.eState.ingame);
		}

		// Rounded to the nearest whole number, so a change of 0.6 adds 1.
		GameMode.Instance.currentMileStone += Mathf.RoundToInt(change);
	}


	/// <summary>
	/// Waits until the player car is more than 50 units away, then turns the collider back on.
	/// </summary>
	IEnumerator Routine(){
		while(true){
			if ( Vector3.Distance(GameMode.Instance.playerCarGameObject.transform.position , transform.position) >50)
			{
				c.enabled = true;
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		StopCoroutine(Routine());

	}
}
