using UnityEngine;

/// <summary>
/// Holds one war against an enemy: its length, a rebel flag, and Time.time at creation.
/// </summary>
public class War
{
	public Nation enemy;
	public bool rebelWar;
	public float startTime, length;

	public War(Nation enemy, float length, bool rebelWar)
	{
		this.enemy = enemy;
		this.rebelWar = rebelWar;
		this.length = length;
		startTime = Time.time;
	}
}
