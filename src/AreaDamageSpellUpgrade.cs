/// <summary>
/// Levels the spell's area damage stat through the shared stat-upgrade base.
/// </summary>
public class AreaDamageSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => Stats.AreaDamage;
}
