/*
 * Central player component: on enable it caches its sibling components and, once per instance,
 * wires health, max-health, damage and inventory events, folding many of them into
 * SomethingChanged. Incoming damage is scaled by Stats.DamageReduction in the before-modified
 * handler; after a hit the player either dies and deactivates itself or gets a blinking
 * invulnerability window. Unspawn and Respawn are coroutines that bracket a room transition:
 * Unspawn freezes the player, adds an invulnerability token and hides the HUD, and Respawn slides
 * it in, removes that token and restores control, so they are meant to run in that order.
 */
using System;
using System.Collections;
using UnityEngine;

public class Player : Entity
{
	public Transform RepawnEffectPrefab;

	public Transform DespawnEffectPrefab;

	public Transform DeathEffectPrefab;

	public AnimationCurve SpawnCurve;

	public SoundEffect LowHealthAlertSound;

	public Renderer BodySprite;

	public int HasOrbitals;

	public int HasBurn;

	public int HasChill;

	private FlashSprite[] flashSprites;

	/// <summary>
	/// Set on the first death and only there, so OnDeath's effects play at most once per instance.
	/// </summary>
	private bool wasDead;

	/// <summary>
	/// Makes Respawn equip the default spells only on the first spawn.
	/// </summary>
	private bool hasEquippedDefault;

	private bool subscribed;

	public Rigidbody Rigidbody { get; private set; }

	public PlayerControls Controls { get; private set; }

	public PlayerStats Stats { get; private set; }

	public Currency Currency { get; private set; }

	public PlayerBlessings Blessings { get; private set; }

	public HitBox HitBox { get; private set; }

	public Orbitals Orbitals { get; private set; }

	public PlayerAnimator PlayerAnimator { get; private set; }

	public SafeFooting SafeFooting { get; private set; }

	public AimAction Aim { get; private set; }

	public MovementAction Movement { get; private set; }

	public InteractAction Interact { get; private set; }

	public SpellsAction Spells { get; private set; }

	public PickupAction Pickup { get; private set; }

	/// <summary>
	/// Raised without details for health, max health, blessing, spell and currency changes.
	/// </summary>
	public event Action SomethingChanged;

	public event Action Spawned;

	public event Action Despawned;

	public override void OnEnable()
	{
		base.OnEnable();
		Rigidbody = GetComponent<Rigidbody>();
		Controls = GetComponent<PlayerControls>();
		Stats = GetComponent<PlayerStats>();
		Currency = GetComponent<Currency>();
		Blessings = GetComponent<PlayerBlessings>();
		HitBox = GetComponent<HitBox>();
		Orbitals = GetComponent<Orbitals>();
		PlayerAnimator = GetComponent<PlayerAnimator>();
		SafeFooting = GetComponent<SafeFooting>();
		Aim = GetComponent<AimAction>();
		Movement = GetComponent<MovementAction>();
		Interact = GetComponent<InteractAction>();
		Spells = GetComponent<SpellsAction>();
		Pickup = GetComponent<PickupAction>();
		flashSprites = GetComponentsInChildren<FlashSprite>();
		// Subscribed on the first enable only, so re-enabling after death or unspawn does not add
		// the handlers again.
		if (subscribed)
		{
			return;
		}
		subscribed = true;
		base.Health.Modified += OnHealthModified;
		base.Health.BeforeModified += OnBeforeHealthModified;
		Stats.MaxHealthStat.Modified += OnMaxHealthModified;
		base.DidDamage += OnPlayerDidDamage;
		// Runs once now so Health.Max matches the stat before any change event arrives.
		OnMaxHealthModified(Stats.MaxHealthStat);
		base.Health.Modified += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Stats.MaxHealthStat.Modified += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Blessings.BlessingAdded += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Blessings.BlessingRemoved += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Blessings.BlessingLeveledUp += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Spells.SpellAdded += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Spells.SpellRemoved += delegate
		{
			this.SomethingChanged?.Invoke();
		};
		Currency.Modifiable.Modified += delegate
		{
			this.SomethingChanged?.Invoke();
		};
	}

	private void OnBeforeHealthModified(Health health, DamageInfo damageInfo)
	{
		if (damageInfo.Delta < 0f)
		{
			// With DamageReduction 0.25 a delta of -20 becomes -15; heals pass through untouched.
			damageInfo.Delta *= 1f - Stats.DamageReduction;
		}
	}

	private IEnumerator MakeInvulnerableCoroutine(float duration)
	{
		Health.AddInvulnerableToken(this);
		float start = Time.time;
		Flash();
		while (TimeUtils.Since(start) < duration)
		{
			float elapsed = TimeUtils.Since(start);
			// Shown for the first 0.03 s of every 0.05 s, a flicker that lasts as long as the
			// token is held.
			BodySprite.enabled = elapsed % 0.05f < 0.03f;
			yield return null;
		}
		BodySprite.enabled = true;
		Health.RemoveInvulnerableToken(this);
	}

	public void MakeInvulnerable(float duration)
	{
		StartCoroutine(MakeInvulnerableCoroutine(duration));
	}

	private void OnPlayerDidDamage(DamageInfo damageInfo)
	{
		if (damageInfo.Delta < 0f)
		{
			// Only actual damage reaches the global PlayerDidDamage event that blessings listen
			// to.
			Singleton<EventManager>.Instance.OnPlayerDidDamage(damageInfo);
		}
	}

	private void OnHealthModified(Health health, DamageInfo damageInfo)
	{
		// The negated test also treats a NaN delta as a hit.
		if (!(damageInfo.Delta >= 0f))
		{
			if (!health.IsAlive)
			{
				OnDeath(damageInfo);
			}
			// Only a surviving player gets the invulnerability window; the alert uses an absolute
			// threshold of 20 health, not a share of Max.
			if (health.IsAlive)
			{
				MakeInvulnerable(Stats.DamageInvulnerabilityDuration);
			}
			if (health.IsAlive && health.Amount <= 20f)
			{
				LowHealthAlertSound.Play(base.transform.position);
			}
		}
	}

	private void OnDeath(DamageInfo damageInfo)
	{
		if (!wasDead)
		{
			Singleton<AudioMixerManager>.Instance.EnableLowPass(this);
			Singleton<EffectsManager>.Instance.SpawnPlayerDeath(base.transform.position);
			UnityEngine.Object.Instantiate(DeathEffectPrefab, base.transform.position, DeathEffectPrefab.rotation);
			// Deactivating stops the player's updates until Respawn reactivates it.
			base.gameObject.SetActive(value: false);
			wasDead = true;
		}
	}

	private void Flash()
	{
		foreach (FlashSprite flashSprite in flashSprites)
		{
			flashSprite.Flash();
		}
	}

	private void OnMaxHealthModified(StackStat<float> maxHealthStat)
	{
		// With Max 100 and Amount 80, raising the stat to 120 gives maxIncrease 20 and heals to
		// 100; lowering it to 70 gives headroom -10, so a -10 modification brings Amount down to
		// the new cap.
		float maxIncrease = maxHealthStat.Value - base.Health.Max;
		float headroom = maxHealthStat.Value - base.Health.Amount;
		base.Health.Max = maxHealthStat.Value;
		if (maxIncrease > 0f)
		{
			Heal(maxIncrease);
		}
		if (headroom < 0f)
		{
			DamageInfo damageInfo = new DamageInfo
			{
				Source = this,
				Delta = headroom,
				HitBox = HitBox
			};
			base.Health.Modify(damageInfo);
		}
	}

	public override void Start()
	{
		base.Start();
	}

	public void ShowBuff(string text, Sprite icon)
	{
		Singleton<EffectsManager>.Instance.PlayerBuff(base.transform.position);
		Singleton<FloatingTextManager>.Instance.ShowText(base.transform.position, text, icon);
	}

	public void Recoil(Vector3 force)
	{
		Rigidbody.AddForce(force, ForceMode.Impulse);
	}

	public IEnumerator Unspawn()
	{
		DisablePlayerAction();
		Health.AddInvulnerableToken(this);
		Rigidbody.velocity = Vector3.zero;
		State = EntityState.Spawning;
		Singleton<RunManager>.Instance.HUDFader.Visible = false;
		Despawned?.Invoke();
		// A caller yielding on Unspawn waits 0.5 s before moving on.
		yield return new WaitForSeconds(0.5f);
	}

	public IEnumerator Respawn(Vector3 position)
	{
		State = EntityState.Spawning;
		// Reactivation runs OnEnable again, where the subscribed flag prevents duplicate handlers.
		base.gameObject.SetActive(value: true);
		Rigidbody.velocity = Vector3.zero;
		// Starts 8 units back along -x and -z and slides in along the diagonal; the camera is
		// teleported near the target with its acceleration zeroed.
		Vector3 startPosition = position + new Vector3(-8f, 0f, -8f);
		Vector3 endPosition = position;
		float cameraAcceleration = Singleton<CameraFollow>.Instance.Acceleration;
		Singleton<CameraFollow>.Instance.Acceleration = 0f;
		Singleton<CameraFollow>.Instance.Teleport(position + new Vector3(-3f, 0f, -3f));
		yield return CoroutineUtils.DurationFixedUpdate(2f, delegate(float t)
		{
			Aim.RotationRoot.forward = new Vector3(1f, 0f, 1f).normalized;
			base.transform.position = Vector3.Lerp(startPosition, endPosition, SpawnCurve.Evaluate(t / 2f));
			// t / 2 is the curve input against the 2 given as the duration, and camera
			// acceleration ramps from 0 back to its saved value over the same span.
			Singleton<CameraFollow>.Instance.Acceleration = Mathf.Lerp(0f, cameraAcceleration, t / 2f);
			return false;
		});
		// Pairs with the token added in Unspawn.
		Health.RemoveInvulnerableToken(this);
		SafeFooting.RememberSafePosition();
		EnablePlayerAction();
		if (!hasEquippedDefault)
		{
			Spells.EquipDefault();
			hasEquippedDefault = true;
		}
		Singleton<RunManager>.Instance.HUDFader.Visible = true;
		this.Spawned?.Invoke();
	}

	public void EnablePlayerAction()
	{
		State = EntityState.Ready;
	}

	public void DisablePlayerAction()
	{
		State = EntityState.Spawning;
		Rigidbody.velocity = Vector3.zero;
	}
}
