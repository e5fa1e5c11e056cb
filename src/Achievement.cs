/*
 * Holds one achievement's text, reward, step progress and badge; State is 0 once steps are
 * complete, otherwise 2 if collected, otherwise the remaining fraction (3 of 10 gives 0.7).
 */
using UnityEngine;
using System;

[Serializable]
public class Achievement
{
	public string Name;
	public string Description;
	public int HCReward;
	public int maxSteps;
	public int actualSteps;
	public bool rewardCollected;

	public Sprite badge;

    public float State => actualSteps == maxSteps ? 0 : rewardCollected ? 2 : 1 - (float)actualSteps / maxSteps;
}
