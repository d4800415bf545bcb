using UnityEngine;

/// <summary>
/// An enemy that a boss level places itself rather than taking from a pool; its AI coroutine plays
/// the fight and the death, so dying despawns nothing.
/// </summary>
public class Boss : BaseEnemy
{
	[Header("Boss")]
	public SoundEffect AggroSound;
	public AudioClip Music;
	public AudioClip Ambience;

	public override void DoDespawn()
	{
	}
}
