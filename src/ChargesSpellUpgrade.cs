/// <summary>
/// Levels the spell's Charges stat through the shared stat-level upgrade logic.
/// </summary>
public class ChargesSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat()
    {
        return Stats.Charges;
    }
}
