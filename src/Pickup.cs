/*
 * Pooled pickup that ages each frame, blinks in its last 2 seconds and returns to its pool on
 * expiry or collection; subclasses override DoPickup and call base last. Initialize must run
 * before Spawn or Despawn, since both use the cached Rigidbody.
 */
using UnityEngine;

public class Pickup : MonoBehaviour, IPoolObject<Pickup>
{
	public SoundEffect PickupSoundEffect;

	public Renderer Renderer;

	public float Lifespan = 5f;

	public bool DieOfOldAge = true;

	private float age;

	public bool CanPull => age > 0.5f;

	public Rigidbody Rigidbody { get; private set; }

	public ObjectPool<Pickup> Pool { get; set; }

	private void Update()
	{
		age += Time.deltaTime;
		if (age > Lifespan - 2f)
		{
			// Visible during the second half of every 0.25 s, so with Lifespan 5 it blinks from 3
			// s on and despawns after 5 s.
			Renderer.enabled = Time.time % 0.25f > 0.125f;
		}
		if (age > Lifespan && DieOfOldAge)
		{
			Pool.Despawn(this);
		}
	}

	public virtual void DoPickup(PickupAction action)
	{
		if (PickupSoundEffect != null)
		{
			PickupSoundEffect.Play(base.transform.position);
		}
		Pool.Despawn(this);
	}

	public void Spawn()
	{
		age = 0f;
		DieOfOldAge = true;
		// Resets the pooled state so that a reused pickup does not carry its old velocity, age or blink.
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.isKinematic = false;
		Renderer.enabled = true;
	}

	public void Despawn()
	{
		age = 0f;
		DieOfOldAge = true;
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.isKinematic = false;
	}

	public void Initialize()
	{
		Rigidbody = GetComponent<Rigidbody>();
	}
}
