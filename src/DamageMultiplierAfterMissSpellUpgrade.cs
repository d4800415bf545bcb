/// <summary>
/// Multiplies rail damage depending on whether the previous rail dealt damage.
/// </summary>
public class DamageMultiplierAfterMissSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public MultiplierStat Multiplier;

    private bool lastRailDidDamage = true;
    private RailSpell railSpell;

    public override void Apply()
    {
        base.Apply();
        railSpell = GetComponent<RailSpell>();
        railSpell.FiredRail += OnFiredRail;
        Spell.BeforeDamage += OnSpellBeforeDamage;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        // Multiplier runs one level ahead of the upgrade level.
        Multiplier.Level = this.Level + 1;
    }

    private void OnSpellBeforeDamage(DamageInfo damageInfo)
    {
        if (!lastRailDidDamage)
        {
            return;
        }
        damageInfo.Delta *= Multiplier.Value;
    }

    private void OnFiredRail(RailDamage railDamage, float chargeAmount)
    {
        // Set true when the rail dealt no damage, despite the field name.
        lastRailDidDamage = railDamage.DamageDone <= 0;
    }

    public override LevelStat<float> GetStat()
    {
        return Multiplier;
    }
}
