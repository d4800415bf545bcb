/// <summary>
/// Levels the spell's Pierce stat through the shared stat-level upgrade logic.
/// </summary>
public class PierceSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat()
    {
        return Stats.Pierce;
    }
}
