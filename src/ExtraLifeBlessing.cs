/*
 * Keeps the player from dying once. A handler on health's BeforeModified catches any change that
 * would leave health at zero or below, cancels it and starts a revive coroutine. The coroutine
 * heals up to ReviveHealth, grants invulnerability, optionally spawns a death effect and takes the
 * blessing off the player. It then slows game time and blinks the body sprite for three unscaled
 * seconds before restoring both. The blessing is also a time-scale modifier, and the coroutine
 * rewrites its factor every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class ExtraLifeBlessing : Blessing, IStatModifier<float>
{
    /// <summary>
    /// Factor that ModifyStat applies to the game time scale; it only has an effect while the
    /// revive coroutine has this registered as a modifier.
    /// </summary>
    private float timeScale = 0.5f;

    public LevelStat<float> ReviveHealth;

    public DamageSource DeathEffect;

    public override int MaxLevel => ReviveHealth.MaxLevel;

    public override int Level
    {
        get
        {
            return ReviveHealth.Level;
        }
        protected set
        {
            ReviveHealth.Level = value;
        }
    }

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            this.Player.Health.BeforeModified += OnBeforeModified;
        }
    }

    public override void Remove(Player player)
    {
        this.Player.Health.BeforeModified -= OnBeforeModified;
    }

    private IEnumerator Revive(Health health, DamageInfo damageInfo)
    {
        // Zeroing the delta inside the BeforeModified path cancels the lethal hit.
        damageInfo.Delta = 0f;
        // Heals by the difference so health lands on ReviveHealth.Value; e.g. health 5 with
        // ReviveHealth 50 heals 45.
        this.Player.Heal(ReviveHealth.Value - health.Amount, this);
        health.AddInvulnerableToken(this);
        if (DeathEffect != null)
        {
            DamageSource damageSource = UnityEngine.Object.Instantiate(DeathEffect, this.Player.transform.position, DeathEffect.transform.rotation);
            damageSource.DamageParent = this.Player;
            damageSource.Initialize();
        }
        Singleton<FloatingTextManager>.Instance.ShowText(this.Player.transform.position + Vector3.up * 2f, Singleton<LocalizationManager>.Instance.Get("message_revived"));
        this.Player.Blessings.Remove(this);
        float timer = 0f;
        Singleton<GameManager>.Instance.TimeScale.AddModifier(this);
        // Counts unscaled time so the slowdown it applies doesn't stretch its own three seconds.
        while (timer < 3f)
        {
            timer += Time.unscaledDeltaTime;
            // Ramps the factor from 0.1 to 1 over the first two seconds; e.g. at timer 1 it is
            // 0.55, and from 2 to 3 seconds it stays at 1.
            timeScale = Mathf.Lerp(0.1f, 1f, Mathf.Clamp01(timer / 2f));
            // Recomputes the time scale so the changed factor is picked up this frame.
            Singleton<GameManager>.Instance.TimeScale.UpdateValue();
            // The sprite shows for 0.03 of every 0.05 seconds, which makes it blink.
            this.Player.BodySprite.enabled = (timer % 0.05f < 0.03f);
            yield return null;
        }
        Singleton<GameManager>.Instance.TimeScale.RemoveModifier(this);
        this.Player.BodySprite.enabled = true;
        health.RemoveInvulnerableToken(this);
    }

    private void OnBeforeModified(Health health, DamageInfo damageInfo)
    {
        // Only a change that leaves health at or below zero triggers the revive; e.g. 10 health
        // with delta -12 gives -2.
        if (health.Amount + damageInfo.Delta > 0f)
        {
            return;
        }
        StartCoroutine(Revive(health, damageInfo));
    }

    public float ModifyStat(float stat)
    {
        return stat * timeScale;
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_extra_life_revive_health", ReviveHealth));
        return list;
    }
}
