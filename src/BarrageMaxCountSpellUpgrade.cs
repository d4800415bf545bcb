/// <summary>
/// Levels MaxCount, so it expects the owning spell to be a BarrageProjectileSpell.
/// </summary>
public class BarrageMaxCountSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat() => (Spell as BarrageProjectileSpell).MaxCount;
}
