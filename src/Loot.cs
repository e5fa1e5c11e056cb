/*
 * Serializable coin and piston amounts. Add and Cross change this instance in place and return it,
 * so calls can be chained.
 */
using System;


[Serializable]
public class Loot
{
	public float coins;
	public float piston;

	public Loot()
	{
		coins = 0;
		piston = 0;
	}

	public Loot(Loot a)
	{
		this.coins = a.coins;
		this.piston = a.piston;
	}

	public Loot(float c, float p)
	{
		Set(c, p);
	}

	/// <summary>
	/// Only coins scale here: 10 coins crossed with 3 gives 30, and piston is unchanged.
	/// </summary>
	public Loot Cross(Loot a)
	{
		this.coins *= a.coins;
		return this;
	}

	public Loot Add(Loot a)
	{
		this.coins += a.coins;
		this.piston += a.piston;
		return this;
	}

	public void Set(float c, float p)
	{
		this.coins = c;
		this.piston = p;
	}

	public void Set(Loot a)
	{
		this.coins = a.coins;
		this.piston = a.piston;
	}
}
