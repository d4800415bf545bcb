/*
 * Same pattern for cold: on Apply it hooks the spell's damage event and puts a ChilledStatusEffect
 * with the current Damp value on each living entity the spell hurts. The level lives in the Damp
 * stat, and at level 0 it shows no stat rows.
 */
using System.Collections.Generic;

public class ApplyColdOnDamageSpellUpgrade : SpellUpgrade
{
    public LevelStat<float> Damp;

    public override int Level { get => Damp.Level; set => Damp.Level = value; }
    public override int MaxLevel => Damp.MaxLevel;

    public override void Apply()
    {
        base.Apply();
        Spell.DidDamage += OnSpellDidDamage;
    }

    public override List<StatInfo> GetSpellStatInfos()
    {
        if (Level == 0)
        {
            return new List<StatInfo>();
        }

        List<StatInfo> statInfos = new List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo(LocalizationKey, Damp));
        return statInfos;
    }

    public override void LevelUp()
    {
        base.LevelUp();
    }

    private void OnSpellDidDamage(DamageInfo damageInfo)
    {
        if (damageInfo.Source == this || damageInfo.Delta >= 0f || !damageInfo.HitBox.Health.IsAlive)
        {
            return;
        }

        Entity entity = damageInfo.HitBox.Health.Entity;
        // An existing chill is left as it is, so a later and larger Damp does not replace it.
        if (entity != null && !(entity.StatusEffects.Find(se => se is ChilledStatusEffect) is ChilledStatusEffect))
        {
            ChilledStatusEffect chilledStatusEffect = new ChilledStatusEffect();
            chilledStatusEffect.DamageParent = this;
            chilledStatusEffect.Damp = Damp.Value;
            chilledStatusEffect.Apply(entity);
        }
    }
}
