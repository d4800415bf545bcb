/*
 * Base for spell components. When enabled, it finds its ComposedSpell, SpellStats and upgrades on
 * the same object, and while equipped it runs the subclass LifeCycle coroutine. Cast state lives
 * on the ComposedSpell, so State reads and writes through it. Subclasses drive casts with
 * StartCast, EndCast, ConsumeCharge and the Cooldown, FireRateInterval and Recharge coroutines.
 * Update tracks button input and refills charges after a long idle.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class Spell : DamageSource
{
    public SpellType Type;
    /// <summary>
    /// When set, CanCast refuses until the button has been released since the last StartCast.
    /// </summary>
    public bool RequireButtonRelease = false;
    /// <summary>
    /// When set, FireRateInterval ends the cast on the first frame the button is up.
    /// </summary>
    public bool EndCastOnReleaseInFireRate = false;
    public bool CanCastWhileOtherIsActive = false;

    public SpellUpgrade[] Upgrades;

    public Player Player => ComposedSpell?.Player;
    public ComposedSpell ComposedSpell { get; private set; }
    public event Action<Spell> StartedCast;
    public event Action<Spell> EndedCast;
    public bool IsCharged { get; protected set; } = false;
    
    private float lastButtonPressStart = 0f;
    public bool IsActive { get; private set; }
    public bool IsUsingCharges => Stats.Charges.Value > 0;
    /// <summary>
    /// Not serialized, so it starts at 0, and Update or Recharge refills it. When the Charges stat
    /// is above zero, CanCast needs at least one.
    /// </summary>
    [NonSerialized] public int Charges = 0;
    /// <summary>
    /// With a maximum of 3: 3 left gives -1, 2 left gives 0, and 0 left gives 2.
    /// </summary>
    public int CurrentChargeIndex => Stats.Charges.Value - Charges - 1;

    protected bool buttonHasBeenReleased = true;

    /// <summary>
    /// Set by subclasses at cast time; Update waits more than twice RechargeTime after it before
    /// refilling charges.
    /// </summary>
    protected float lastAfterCast = 0f;

    public abstract IEnumerator LifeCycle();

    public SpellsAction Spells => ComposedSpell.Spells;
    public CastState State
    {
        get => ComposedSpell.State;
        set => ComposedSpell.State = value;
    }
    /// <summary>
    /// Input slots are one-based, while ComposedSpell slots are zero-based.
    /// </summary>
    public int CurrentSlot => ComposedSpell.CurrentSlot + 1;
    public bool ButtonPressed => ComposedSpell.TestButtonPressed || Player.Controls.Spell(CurrentSlot);
    public bool ButtonWasPressedThisFrame => Player.Controls.SpellAction(CurrentSlot).WasPressedThisFrame();
    public bool ButtonWasReleasedThisFrame => Player.Controls.SpellAction(CurrentSlot).WasReleasedThisFrame();
    public bool ButtonWasPressedRecently => ComposedSpell.TestButtonPressed || TimeUtils.Since(lastButtonPressStart) < 0.25f;

    private Coroutine lifeCycle;

    public bool IsActiveSpell => Player.Spells.ActiveSpell == this;

    /// <summary>
    /// All of these must hold: the player can act, the state is Idle, the button was released when
    /// that is required, and no other spell is active unless this one is or it is allowed. A charge
    /// must also be left when charges are in use.
    /// </summary>
    public virtual bool CanCast()
    {
        return Player.CanAct && State == CastState.Idle && (!RequireButtonRelease || buttonHasBeenReleased) && (CanCastWhileOtherIsActive || IsActiveSpell || Player.Spells.ActiveSpell == null) && (!IsUsingCharges || Charges > 0);
    }

    public SpellStats Stats { get; private set; }

    /// <summary>
    /// Siblings are looked up on the same object, so ComposedSpell and SpellStats must sit beside
    /// the spell. Damage from this spell is credited to the ComposedSpell.
    /// </summary>
    public virtual void OnEnable()
    {
        ComposedSpell = GetComponent<ComposedSpell>();
        DamageParent = ComposedSpell;
        Upgrades = GetComponents<SpellUpgrade>();
        Stats = GetComponent<SpellStats>();

        ComposedSpell.Equipped += OnEquipped;
        ComposedSpell.Unequipped += OnUnequipped;
    }

    public virtual void OnEquipped(ComposedSpell composedSpell)
    {
        // The handle check keeps a repeated Equipped event from starting a second life cycle.
        // Clearing the handle on unequip lets the next equip start a new one.
        if (lifeCycle == null)
        {
            lifeCycle = StartCoroutine(LifeCycle());
        }
    }

    public virtual void OnUnequipped(ComposedSpell composedSpell)
    {
        if (lifeCycle != null)
        {
            StopCoroutine(lifeCycle);
        }
        lifeCycle = null;
    }

    public virtual void Update()
    {
        if (Player == null)
        {
            return;
        }

        IsActive = ButtonPressed;
        if (ButtonWasPressedThisFrame)
        {
            lastButtonPressStart = Time.time;
        }

        if (ButtonWasReleasedThisFrame)
        {
            buttonHasBeenReleased = true;
        }

        // Charges refill when the spell is Idle and more than twice RechargeTime has passed since
        // lastAfterCast, e.g. a RechargeTime of 1.5 s means a wait of over 3 s.
        if (Stats.Charges.Value > 0)
        {
            if (ComposedSpell.State == CastState.Idle && TimeUtils.Since(lastAfterCast) > Stats.RechargeTime.Value * 2f && Charges < Stats.Charges.Value)
            {
                RestoreCharges(Stats.Charges.Value);
            }
        }
    }

    public void StartIdle()
    {
        State = CastState.Idle;
    }

    /// <summary>
    /// CanCast checks the cleared buttonHasBeenReleased for RequireButtonRelease spells, and the
    /// ActiveSpell set here blocks other spells.
    /// </summary>
    public void StartCast()
    {
        State = CastState.DuringCast;
        buttonHasBeenReleased = false;
        Spells.ActiveSpell = this;
        StartedCast?.Invoke(this);
    }

    public virtual void CancelCast() { }

    public void ConsumeCharge()
    {
        if (IsUsingCharges)
        {
            Charges = Mathf.Max(0, Charges - 1);
        }
    }

    public void StartCooldown()
    {
        State = CastState.Cooldown;
    }

    public void EndCooldown()
    {
        State = CastState.Idle;
    }

    public void EndCast()
    {
        IsActive = false;
        // Clears ActiveSpell only if it still points here, so another spell's claim is left alone.
        if (Spells.ActiveSpell == this)
        {
            Spells.ActiveSpell = null;
        }
        EndedCast?.Invoke(this);
    }

    private float currentCooldown = 0f;
    private float lastFloatingTextTime = 0f;
    private FloatingTextUI lastFloatingText = null;
    /// <summary>
    /// A Cooldown stat of zero or less goes straight to Idle. Otherwise the remaining time drops
    /// each frame, capped at the current stat so a lowered stat shortens it, and the loop updates
    /// the slot progress until it ends or ResetCooldown stops it. A press during the cooldown
    /// shows, or reuses within 2 s, a floating text with the time left. The text follows the player
    /// and fades fast at the end.
    /// </summary>
    public IEnumerator Cooldown()
    {
        currentCooldown = 0f;
        if (Stats.Cooldown.Value > 0f)
        {
            StartCooldown();
            currentCooldown = Stats.Cooldown.Value;
            while (currentCooldown > 0f && !resetCooldown)
            {
                currentCooldown = Mathf.Min(currentCooldown - Time.deltaTime, Stats.Cooldown.Value);
                ComposedSpell.CurrentStateProgress = 1f - currentCooldown / Stats.Cooldown.Value;

                if (ButtonWasPressedThisFrame)
                {
                    if (TimeUtils.Since(lastFloatingTextTime) < 2f && lastFloatingText != null)
                    {
                        lastFloatingText.transform.position = Player.transform.position + Vector3.up * 1f;
                        lastFloatingText.Initialize("-" + NumberUtils.ToDecimalIfSmall(currentCooldown) + "s", ComposedSpell.Icon);
                    }
                    else
                    {
                        lastFloatingText = Singleton<FloatingTextManager>.Instance.ShowText(Player.transform.position + Vector3.up * 1f, "-" + NumberUtils.ToDecimalIfSmall(currentCooldown) + "s", ComposedSpell.Icon);
                        lastFloatingTextTime = Time.time;
                    }
                }

                if (lastFloatingText != null)
                {
                    lastFloatingText.transform.position = Player.transform.position + Vector3.up * 1f;
                    lastFloatingText.Text.text = NumberUtils.ToDecimalIfSmall(currentCooldown) + "s";
                }
                yield return null;
            }

            if (lastFloatingText != null)
            {
                lastFloatingText.Animator.SetBool("FastFade", true);
                lastFloatingText = null;
            }
        }
        // The flag is cleared on every path, so one reset ends at most one cooldown.
        resetCooldown = false;

        ComposedSpell.CurrentStateProgress = 0f;

        EndCooldown();
    }
    
    /// <summary>
    /// Waits FireRate seconds, re-reading the stat each frame. With EndCastOnReleaseInFireRate, the
    /// first frame the button is up ends the cast once while the wait continues.
    /// </summary>
    public IEnumerator FireRateInterval()
    {
        float time = 0f;

        bool hasEnded = false;
        while (time < Stats.FireRate.Value)
        {
            time += Time.deltaTime;

            if (EndCastOnReleaseInFireRate && !ButtonPressed && !hasEnded)
            {
                EndCast();
                hasEnded = true;
            }

            yield return null;
        }
    }

    private bool resetCooldown = false;
    public void ResetCooldown()
    {
        resetCooldown = true;
    }

    /// <summary>
    /// Shifts the running cooldown by a fraction of the full Cooldown: with 4 s, -0.25 removes 1 s.
    /// The loop's cap stops a positive shift from going past the full length.
    /// </summary>
    public void ModifyCooldown(float addMultiplier)
    {
        currentCooldown += Stats.Cooldown.Value * addMultiplier;
    }

    /// <summary>
    /// Never goes past the Charges stat: 1 left plus 5, with a maximum of 3, gives 3.
    /// </summary>
    public void RestoreCharges(int count)
    {
        Charges = Mathf.Min(Charges + count, Stats.Charges.Value);
    }

    private float currentRecharge = 0f;
    /// <summary>
    /// Counts RechargeTime down like Cooldown, but also stops once charges are full elsewhere, then
    /// refills all charges and returns to Idle. Its floating text shows the time without a minus
    /// sign.
    /// </summary>
    public IEnumerator Recharge()
    {
        State = CastState.Recharging;

        currentRecharge = Stats.RechargeTime.Value;
        while (currentRecharge > 0f && Charges < Stats.Charges.Value)
        {
            currentRecharge = Mathf.Min(currentRecharge - Time.deltaTime, Stats.RechargeTime.Value);
            ComposedSpell.CurrentStateProgress = 1f - currentRecharge / Stats.RechargeTime.Value;

            if (ButtonWasPressedThisFrame && Charges != Stats.Charges.Value)
            {
                if (TimeUtils.Since(lastFloatingTextTime) < 2f && lastFloatingText != null)
                {
                    lastFloatingText.transform.position = Player.transform.position + Vector3.up * 1f;
                    lastFloatingText.Initialize(NumberUtils.ToDecimalIfSmall(currentRecharge) + "s", ComposedSpell.Icon);
                }
                else
                {
                    lastFloatingText = Singleton<FloatingTextManager>.Instance.ShowText(Player.transform.position + Vector3.up * 1f, NumberUtils.ToDecimalIfSmall(currentRecharge) + "s", ComposedSpell.Icon);
                    lastFloatingTextTime = Time.time;
                }
            }

            if (lastFloatingText != null)
            {
                lastFloatingText.transform.position = Player.transform.position + Vector3.up * 1f;
                lastFloatingText.Text.text = NumberUtils.ToDecimalIfSmall(currentRecharge) + "s";
            }
            yield return null;
        }

        if (lastFloatingText != null)
        {
            lastFloatingText.Animator.SetBool("FastFade", true);
            lastFloatingText = null;
        }

        RestoreCharges(Stats.Charges.Value);

        State = CastState.Idle;
    }

    public void ModifyRecharge(float addMultiplier)
    {
        currentRecharge += Stats.RechargeTime.Value * addMultiplier;
    }

    public virtual IEnumerator Test(float duration)
    {
        ComposedSpell.TestButtonPressed = true;
        yield return new WaitForSeconds(duration);
        ComposedSpell.TestButtonPressed = false;
    }
}
