/*
 * Levels the spell's Multishot stat and ties two costs to it. It registers as a Cooldown modifier
 * that reads CooldownMultiplier by level. It also scales every damage delta by DamageMultiplier,
 * whose level is set to the Multishot level on each level-up.
 */
using System.Collections.Generic;
public class MultishotSpellUpgrade : StatLevelSpellUpgrade<int>, IStatModifier<float>
{
    public LevelStat<float> CooldownMultiplier;
    public MultiplierStat DamageMultiplier;

    public override LevelStat<int> GetStat() => Stats.Multishot;

    public override void OnEnable()
    {
        base.OnEnable();
        Stats.Cooldown.AddModifier(this);
        Spell.BeforeDamage += OnSpellBeforeDamage;
    }

    private void OnSpellBeforeDamage(DamageInfo damageInfo)
    {
        damageInfo.Delta *= DamageMultiplier.Value;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        DamageMultiplier.Level = Stats.Multishot.Level;
        Stats.Cooldown.UpdateValue();
    }

    public float ModifyStat(float stat)
    {
        // Values is indexed by Level directly, so it needs an entry for every level from zero to
        // MaxLevel.
        return stat * CooldownMultiplier.Values[Level];
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        var infos = base.GetSpellStatInfos();
        if (Level > 0)
        {
            infos.Add(new()
            {
                Key = "statinfo_damage_multiplier",
                Value = DamageMultiplier.FormatValue(DamageMultiplier.Value)
            });
        }
        return infos;
    }
}
