/*
 * Heals the player in small ticks while they stand still at low health during an encounter or
 * arena level. Update checks the level type and that an encounter isn't cleared. It also requires
 * health at or below MaxFraction of max. It then heals HealPerSecond times Interval every Interval
 * seconds, once the player hasn't moved for Delay seconds. Leaving a one-unit radius counts as
 * moving and resets that wait.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class LazyHealBlessing : Blessing
{
    public float Delay = 0.5f;

    public float Interval = 0.1f;

    public float MaxFraction = 0.5f;

    public LevelStat<float> HealPerSecond;

    /// <summary>
    /// Time of the last heal tick, compared against Interval.
    /// </summary>
    public float lastHeal;

    /// <summary>
    /// Time the player last left the one-unit radius around lastPosition.
    /// </summary>
    public float lastMoved;

    public Vector3 lastPosition = Vector3.zero;

    private Player player;

    public override int Level
    {
        get
        {
            return HealPerSecond.Level;
        }
        protected set
        {
            HealPerSecond.Level = value;
        }
    }

    public override int MaxLevel => HealPerSecond.MaxLevel;

    public override void Apply(Player player, bool first)
    {
        base.Apply(player, first);
        this.player = player;
    }

    private void Update()
    {
        if (!IsEquipped || !player.Health.IsAlive)
        {
            return;
        }

        // Only encounter and arena levels qualify, and only while health is at most MaxFraction of
        // max; e.g. 50 of 100 with fraction 0.5 still heals, but 51 does not.
        if (Singleton<RunManager>.Instance.CurrentLevel == null ||
            (!(Singleton<RunManager>.Instance.CurrentLevel is EncounterLevel) && !(Singleton<RunManager>.Instance.CurrentLevel is ArenaMode)) ||
            !(player.Health.Amount <= player.Health.Max * MaxFraction))
        {
            return;
        }

        if(Singleton<RunManager>.Instance.CurrentLevel is EncounterLevel && ((EncounterLevel)Singleton<RunManager>.Instance.CurrentLevel).Cleared)
            return;

        if (TimeUtils.Since(lastHeal) > Interval && TimeUtils.Since(lastMoved) > Delay)
        {
            // The heal is scaled to the tick length so the per-second rate holds; e.g. 10 HP/s at
            // 0.1 s ticks gives 1 HP per tick.
            player.Heal(HealPerSecond.Value * Interval, this);
            lastHeal = Time.time;
        }

        // Drift under one unit doesn't count as movement, and lastPosition only moves once the
        // player crosses that threshold.
        if (Vector3.Distance(player.transform.position, lastPosition) > 1f)
        {
            lastMoved = Time.time;
            lastPosition = player.transform.position;
        }
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        List<StatInfo> list = new List<StatInfo>();
        list.Add(SpellStats.GetStatInfo("statinfo_blessing_lazy_heal_hps", HealPerSecond));
        return list;
    }
}
