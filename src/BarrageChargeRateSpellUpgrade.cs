/// <summary>
/// Levels ChargeInterval, so it expects the owning spell to be a BarrageProjectileSpell.
/// </summary>
public class BarrageChargeRateSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => (Spell as BarrageProjectileSpell).ChargeInterval;
}
