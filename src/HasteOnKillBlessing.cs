/*
 * Sometimes speeds up the player's spells after a kill. A global PlayerDidDamage handler rolls
 * against Chance when a hit leaves its target dead, no haste is active and enough time has passed
 * since the last proc. A proc starts a coroutine that adds this blessing as a multiplier on every
 * spell's Cooldown, FireRate and RechargeTime for Duration seconds, then removes it. The handler
 * and the coroutine share the active flag and lastProc to keep procs from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class HasteOnKillBlessing : Blessing, IStatModifier<float>
{
    public float Amount = 0.5f;

    public SecondsStat Duration;

    public float Chance = 0.1f;

    public float MinInterval = 10f;

    public Transform BuffEffect;

    /// <summary>
    /// Stays set for the whole coroutine, including a one-second tail after the modifiers come off.
    /// </summary>
    private bool active;

    /// <summary>
    /// Starts at the lowest float so the interval check can't block the first kill.
    /// </summary>
    private float lastProc = float.MinValue;

    private ShopItem shopItem;

    private Player player;

    public override int Level
    {
        get
        {
            return Duration.Level;
        }
        protected set
        {
            Duration.Level = value;
        }
    }

    public override int MaxLevel => Duration.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        if (first)
        {
            Singleton<EventManager>.Instance.PlayerDidDamage += OnPlayerDidDamage;
        }
        // The shop item supplies the name and icon shown in the buff display.
        shopItem = GetComponent<ShopItem>();
    }

    private void OnPlayerDidDamage(DamageInfo damageInfo)
    {
        // The gap is measured from the start of the last proc, so Duration is added; e.g.
        // MinInterval 10 and Duration 3 need more than 13 seconds between procs.
        if (!active && Time.time - lastProc > MinInterval + Duration.Value && 
        !damageInfo.HitBox.Health.IsAlive && UnityEngine.Random.value <= Chance)
        {
            StartCoroutine(ApplyHaste(Player));
        }
    }

    public override void Remove(Player player)
    {
        base.Remove(player);
        Singleton<EventManager>.Instance.PlayerDidDamage -= OnPlayerDidDamage;
    }

    public float ModifyStat(float stat)
    {
        // With the default Amount of 0.5 this halves cooldown, fire rate and recharge time alike.
        return stat * Amount;
    }

    private IEnumerator ApplyHaste(Player player)
    {
        active = true;
        player.ShowBuff(shopItem.Name, shopItem.Icon);
        lastProc = Time.time;
        foreach(var spell in player.Spells.Spells)
        {
            if(spell == null)
                continue;

            spell.Spell.Stats.Cooldown.AddModifier(this);
            spell.Spell.Stats.FireRate.AddModifier(this);
            spell.Spell.Stats.RechargeTime.AddModifier(this);
        }
        yield return new WaitForSeconds(Duration.Value);
        foreach(var spell in player.Spells.Spells)
        {
            if (spell == null)
                continue;

            spell.Spell.Stats.Cooldown.RemoveModifier(this);
            spell.Spell.Stats.FireRate.RemoveModifier(this);
            spell.Spell.Stats.RechargeTime.RemoveModifier(this);
        }
        // One more second before clearing active keeps the handler from proccing right as the
        // haste ends.
        yield return new WaitForSeconds(1f);
        active = false;
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_haste_on_kill_duration", Duration));
        return list;
    }
}
