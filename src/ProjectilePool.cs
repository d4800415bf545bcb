/*
 * Gives Projectile objects a concrete pool type with no added behaviour.
 */
using UnityEngine;

public class ProjectilePool : ObjectPool<Projectile>
{
}
