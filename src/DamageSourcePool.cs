/*
 * Gives DamageSource objects a concrete pool type with no added behaviour.
 */
using UnityEngine;

public class DamageSourcePool : ObjectPool<DamageSource>
{
}
