/// <summary>
/// Levels the spell's RechargeTime stat through the shared stat-level upgrade logic.
/// </summary>
public class RechargeTimeSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.RechargeTime;
    }
}
