/*
 * Upgrade that hooks its spell's damage event on Apply and puts a BleedStatusEffect carrying the
 * current Damage value on each living entity the spell hurts, unless that entity already has one.
 * The upgrade's level is the Damage stat's level, and at level 0 it shows no stat rows.
 */
using System.Collections.Generic;

public class ApplyBurnOnDamageSpellUpgrade : SpellUpgrade
{
    public LevelStat<float> Damage;

    public override int Level { get => Damage.Level; set => Damage.Level = value; }
    public override int MaxLevel => Damage.MaxLevel;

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
        statInfos.Add(SpellStats.GetStatInfo(LocalizationKey, Damage));
        return statInfos;
    }

    private void OnSpellDidDamage(DamageInfo damageInfo)
    {
        // Ignores damage this upgrade dealt itself, zero or positive deltas, and targets that are
        // already dead.
        if (damageInfo.Source == this || damageInfo.Delta >= 0f || !damageInfo.HitBox.Health.IsAlive)
        {
            return;
        }

        Entity entity = damageInfo.HitBox.Health.Entity;
        if (entity != null && !(entity.StatusEffects.Find(se => se is BleedStatusEffect) is BleedStatusEffect))
        {
            BleedStatusEffect bleedStatusEffect = new BleedStatusEffect();
            bleedStatusEffect.DamageParent = this;
            bleedStatusEffect.Damage = Damage.Value;
            bleedStatusEffect.Apply(entity);
        }
    }
}
