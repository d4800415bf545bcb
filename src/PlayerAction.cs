/*
 * Base for player action components; Player stays null until Start caches it.
 */
using UnityEngine;

public class PlayerAction : DamageSource
{
	private Player player;

	public Player Player => player;

	public PlayerControls Controls => player.Controls;

	public virtual void Start()
	{
		player = GetComponent<Player>();
	}
}
