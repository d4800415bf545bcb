/*
 * Serializable arena wave settings: regular and elite enemy types, their counts and spawn
 * intervals, and the wave's duration.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

[Serializable]
public class ArenaModeSpawn
{
	[Header("Enemies")] public BaseEnemy[] EnemyTypes;
	[Header("Elites")] public BaseEnemy[] EliteTypes;

	public int EliteCount;
	
	[Header("Timing")] 
	public float Duration = 60;
	public float SpawnEnemyInterval = 10;
	public int EnemyCount = 5;

	public float SpawnEliteInterval = 20f;
}
