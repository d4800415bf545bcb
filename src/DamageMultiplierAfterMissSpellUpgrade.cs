/// <summary>
/// Multiplies a rail spell's damage after a rail that did no damage. Each FiredRail event records
/// whether that shot missed, and every BeforeDamage call made while the flag is set scales the
/// delta by Multiplier.
/// </summary>
public class DamageMultiplierAfterMissSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public MultiplierStat Multiplier;

    private bool lastRailMissed;
    private RailSpell railSpell;

    public override void Apply()
    {
        base.Apply();
        railSpell = GetComponent<RailSpell>();
        railSpell.FiredRail += OnFiredRail;
        Spell.BeforeDamage += OnSpellBeforeDamage;
    }

    private void OnSpellBeforeDamage(DamageInfo damageInfo)
    {
        if (!lastRailMissed)
        {
            return;
        }
        damageInfo.Delta *= Multiplier.Value;
    }

    private void OnFiredRail(RailDamage railDamage, float chargeAmount)
    {
        // A DamageDone of zero or less counts as a miss. The flag is overwritten on every shot.
        lastRailMissed = railDamage.DamageDone <= 0;
    }

    public override LevelStat<float> GetStat()
    {
        return Multiplier;
    }
}
