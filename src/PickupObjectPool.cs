/*
 * Gives Pickup objects a concrete pool type with no added behaviour.
 */
using UnityEngine;

public class PickupObjectPool : ObjectPool<Pickup>
{
}
