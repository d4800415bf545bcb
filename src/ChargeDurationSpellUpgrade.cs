/// <summary>
/// Levels the spell's charge duration through the shared stat-upgrade base.
/// </summary>
public class ChargeDurationSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => Stats.ChargeDuration;
}
