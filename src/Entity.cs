/*
 * Base for game characters: wires the sibling Health component to hurt and death sounds, floating
 * damage numbers and status-effect cleanup, and ticks each attached StatusEffect from Unity's
 * Update and FixedUpdate while alive. Health events flow into OnHealthModified, which merges hits
 * landing within about a second into one floating number, and Update closes that window. Heal and
 * Kill go through Health.Modify, so they raise the same events.
 */
using UnityEngine;
using TELDAVIK.Data;
using System;
using UnityEngine.Events;

public class Entity : DamageSource
{
    [Header("Sound Effects")]
    public SoundEffect HurtSoundEffect;
    public SoundEffect DeathSoundEffect;

    public Health Health { get; private set; }

    public bool CanAct => Health.IsAlive && State == EntityState.Ready;

    public EntityState State = EntityState.Spawning;

    public ObservableList<StatusEffect> StatusEffects = new ObservableList<StatusEffect>();

    protected float lastDamage;

    private float damageAccumulator;
    private FloatingTextUI lastText;

    private bool initialized;

    public virtual void OnEnable()
    {
        damageAccumulator = 0f;
        // Handlers are attached only once, so re-enabling the object does not subscribe twice;
        // only the damage running total is reset.
        if (initialized) return;
        initialized = true;
        Health = GetComponent<Health>();
        Health.Died += (h,di) =>
        {
            // Copied to an array because Remove takes each effect out of StatusEffects while it is
            // being walked.
            foreach(var effect in StatusEffects.ToArray())
            {
                effect.Remove();
            }
        };

        Health.Modified += OnHealthModified;
    }

    private void OnHealthModified(Health h, DamageInfo di)
    {
        if (di.Delta < 0f)
        {
            if(HurtSoundEffect != null && h.IsAlive)
                HurtSoundEffect.Play(transform.position, 1, 1);

            if (DeathSoundEffect != null && !h.IsAlive)
                DeathSoundEffect.Play(transform.position, 1, 1);
        }

        //Damage numbers
        if (di.Delta != 0 && di.Type != DamageType.Pit)
        {
            if (Singleton<Settings>.Instance.QualityDamageNumbers.Value)
            {
                lastDamage = Time.time;
                // Changes are summed while the window is open: -3 then -4.6 gives -7.6, shown as a
                // single pink 8; a net positive total is shown in green.
                damageAccumulator += di.Delta;
                var text = Mathf.RoundToInt(Mathf.Abs(damageAccumulator)).ToString();
                var position = (di.HitBox ? di.HitBox.transform.position : Health.transform.position) + Vector3.up * 2f;
                if (lastText == null)
                {
                    lastText = Singleton<FloatingTextManager>.Instance.ShowText(position, text, color: damageAccumulator > 0f ? ColorUtils.Green : ColorUtils.Pink);
                }
                else
                {
                    lastText.Initialize(text, color: damageAccumulator > 0f ? ColorUtils.Green : ColorUtils.Pink);
                    lastText.transform.position = position;
                }
            }
        }
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
        // More than a second without a counted change closes the window: the next hit starts a
        // fresh total and a new floating text.
        if (TimeUtils.Since(lastDamage) > 1f)
        {
            if (lastText != null)
            {
                lastText = null;
            }
            damageAccumulator = 0f;
        }

        if (Health.IsAlive)
        {
            // Snapshot for the same reason as the Died handler: an effect may remove itself when
            // its duration runs out.
            foreach (var statusEffect in StatusEffects.ToArray())
            {
                statusEffect.Update();
            }
        }
    }

    public virtual void FixedUpdate()
    {
        if (Health.IsAlive)
        {
            foreach (var statusEffect in StatusEffects.ToArray())
            {
                statusEffect.FixedUpdate();
            }
        }
    }

    public void Heal(float amount, DamageSource damageSource = null)
    {
        var damageInfo = new DamageInfo()
        {
            Source = damageSource,
            Delta = amount
        };

        Health.Modify(damageInfo);
    }

    public void Kill()
    {
        var damageInfo = new DamageInfo
        {
            Source = this,
            Delta = -Health.Max,
        };
        Health.Modify(damageInfo);
    }
}
