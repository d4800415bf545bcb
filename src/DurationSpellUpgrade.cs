/// <summary>
/// Levels the spell's own duration stat.
/// </summary>
public class DurationSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.Duration;
    }
}
