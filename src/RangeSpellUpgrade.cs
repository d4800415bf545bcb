/// <summary>
/// Levels the spell's Range stat through the shared stat-level upgrade logic.
/// </summary>
public class RangeSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.Range;
    }
}
