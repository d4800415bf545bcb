/*
 * Holds one lightweight projectile's state as plain fields that ProjectileManager moves, draws and
 * collides, while letting it act as a damage source and a VFX binding target. It is not a Unity
 * component, so its component and transform lookups return default or null, and its damage events
 * are relayed to whoever subscribed.
 */
using System;
using UnityEngine;

public class FastProjectile : IDamageSource, ICustomVFXBindable {
	public event Action<DamageInfo> BeforeDamage;
	public event Action<DamageInfo> DidDamage;
	public event Action<Entity, StatusEffect> StatusEffectApplied;


	public T GetComponent<T>() {
		return default(T);
	}

	/// <summary>
	/// Follows DamageParent links upward and returns the last source with no parent, or this
	/// projectile when it has none.
	/// </summary>
	public IDamageSource GetRootParent() {
		if (DamageParent == null) { return this; }
		return DamageParent.GetRootParent();
	}

	public void OnBeforeDamage(ref DamageInfo damageInfo) {
		BeforeDamage?.Invoke(damageInfo);
	}

	public void OnDidDamage(DamageInfo damageInfo) {
		DidDamage?.Invoke(damageInfo);
	}

	public void OnStatusEffectApplied(Entity entity, StatusEffect statusEffect) {
		StatusEffectApplied?.Invoke(entity, statusEffect);
	}

	public Vector3 Position;
	public Vector3 Velocity;
  public Vector3 Forward;
	public Quaternion Rotation;
	public float Age;
	public float Lifespan;
	public bool Remove;
	public float Damage;

	public int ChargeIndex { get; set; }
	public IDamageSource DamageParent { get; set; }
	public GameObject gameObject => null;

  public Transform transform => null;

  public Vector3 Direction { get => Forward; set => Forward = value; }

  public bool Enabled { get; set; } = true;
	public Color Color = ColorUtils.Pink;
	public Color VFXColor { get => Color; set => Color = value; }
	public float VFXRadius { get; set; } = 1f;

	Vector3 ICustomVFXBindable.Position { get => Position; set => Position = value; }
	Vector3 ICustomVFXBindable.Velocity { get => Velocity; set => Velocity = value; }
}
