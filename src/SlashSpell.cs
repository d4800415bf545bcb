/*
 * Melee spell in which starting a charge fires a slash at once, and a charge held beyond
 * ChargeDuration fires an omni slash from CastCharged. Each slash spawns as a child of the player,
 * is scaled by Range, is tilted and mirrored in turn by a running counter, and is credited to this
 * spell. Slashes knock back the rigidbodies they hit, and the player is pushed along the aim.
 * Slashed and OmniSlashed pass each new damage source to listeners.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SlashSpell : ChargedSpell
{
    public DamageSource SlashPrefab;
    public AnimationCurve ForwardSpeedCurve;
    public SimpleProgress SimpleProgress;
    public DamageSource OmniSlashPrefab;
    public float ForwardSpeed = 2f;
    public float Pushback = 20f;

    [Header("Sound")]
    public SoundEffect CastSoundEffect;
    public SoundEffect OmniSoundEffect;

    public event Action<DamageSource> Slashed;
    public event Action<DamageSource> OmniSlashed;

    /// <summary>
    /// Counts slashes and only grows; its parity picks the tilt side, the mirroring and the swipe
    /// animation.
    /// </summary>
    private int slashSequence = 0;
    public IEnumerator Slash()
    {
        CastSoundEffect.Play(Player.Aim.ProjectileSource.position);

        Vector3 scale = SlashPrefab.transform.localScale;
        scale *= Stats.Range.Value;

        DamageSource slash = Instantiate(SlashPrefab, Player.transform.position + Vector3.up * 0.5f, Player.Aim.ProjectileSource.rotation, Player.transform);
        slash.transform.localScale = scale;
        slash.InitializeSourceSpell(this);
        slash.ChargeIndex = Charges + 1;
        slash.DamageParent = this;
        Slashed?.Invoke(slash);

        // Even counts tilt 15 degrees one way, while odd counts tilt the other way and are
        // mirrored on X, so consecutive slashes alternate.
        bool flip = slashSequence % 2 == 1;
        slash.transform.RotateAround(slash.transform.position, slash.transform.forward, flip ? -15f : 15f);

        Player.PlayerAnimator.Swipe(slashSequence);

        if (flip)
        {
            slash.transform.localScale = Vector3.Scale(slash.transform.localScale, new Vector3(-1f, 1f, 1f));
        }

        // Knockback follows the forward of the hit source's DamageParent, which is this spell's
        // transform. A hit without a Rigidbody gets no push, no hit effect and no camera shake.
        slash.DidDamage += (damageInfo) =>
        {
            Rigidbody rb = damageInfo.HitBox.Health.GetComponent<Rigidbody>();
            if (rb == null)
            {
                return;
            }

            rb.AddForce(damageInfo.Source.DamageParent.transform.forward * Pushback, ForceMode.Impulse);
            Singleton<EffectsManager>.Instance.ProjectileHit(damageInfo.Position, Vector3.zero, damageInfo.Source.DamageParent.transform.forward, ColorUtils.Cyan);
            Singleton<CameraShake>.Instance.Shake(damageInfo.Position, 4.5f);
        };

        Player.Rigidbody.AddForce(Player.Aim.AimDirection * ForwardSpeed, ForceMode.Impulse);
        slashSequence += 1;

        // Spell.Update measures its charge-refill wait from this time.
        lastAfterCast = Time.time;

        yield return null;
    }

    /// <summary>
    /// Until duration passes, it moves the player one unit right of the start, waits for Idle,
    /// holds the test button until a cast leaves Idle, then releases it and pauses 0.05 s. The
    /// start position is restored at the end.
    /// </summary>
    public override IEnumerator Test(float duration)
    {
        float start = Time.time;

        Vector3 startPosition = Player.transform.position;
        while (TimeUtils.Since(start) < duration)
        {
            Player.transform.position = startPosition + Vector3.right;
            while (State != CastState.Idle)
            {
                yield return null;
            }

            ComposedSpell.TestButtonPressed = true;

            while (State == CastState.Idle)
            {
                yield return null;
            }

            ComposedSpell.TestButtonPressed = false;
            
            yield return new WaitForSeconds(0.05f);
        }

        Player.transform.position = startPosition;
    }

    public override void StartCharge()
    {
        State = CastState.Charging;
        StartCoroutine(Slash());
    }

    public override void UpdateCharge(float chargeDuration)
    {
        // The bar shows only after 0.25 s of charging and is full at ChargeDuration, e.g. 0.5 s
        // into a 2 s charge shows 0.25.
        SimpleProgress.IsVisible = chargeDuration > 0.25f;
        SimpleProgress.Value = Mathf.Clamp01(chargeDuration / Stats.ChargeDuration.Value);
        SimpleProgress.transform.position = Player.transform.position + Vector3.up * 2.5f;
    }

    public override IEnumerator CastCharged(float chargeDuration, int chargeIndex = -1)
    {
        SimpleProgress.IsVisible = false;
        // The charge must last strictly longer than ChargeDuration. The omni slash then gives 0.25
        // s of invulnerability and clears IsCharged.
        if (chargeDuration > Stats.ChargeDuration.Value)
        {
            DamageSource omniSlash = Instantiate(OmniSlashPrefab, Player.transform.position, Quaternion.identity, Player.transform);
            omniSlash.transform.localScale *= Stats.Range.Value;
            omniSlash.InitializeSourceSpell(this);
            OmniSoundEffect.Play(Player.transform.position);
            Player.MakeInvulnerable(0.25f);
            IsCharged = false;
            OmniSlashed?.Invoke(omniSlash);
        }

        yield return null;
    }
}
