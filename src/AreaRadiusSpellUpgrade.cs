/// <summary>
/// Levels the spell's area radius stat through the shared stat-upgrade base.
/// </summary>
public class AreaRadiusSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => Stats.AreaRadius;
}
