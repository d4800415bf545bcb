/*
 * Gives sound effect objects a concrete pool type with no added behaviour.
 */
using UnityEngine;

public class SoundEffectPool : ObjectPool<SoundEffectPoolObject>
{ 
}
