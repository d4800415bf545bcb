/// <summary>
/// Levels the spell's Radius stat through the shared stat-level upgrade logic.
/// </summary>
public class RadiusSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.Radius;
    }
}
