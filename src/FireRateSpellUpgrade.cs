/// <summary>
/// Levels the spell's FireRate stat through the shared stat-level upgrade logic.
/// </summary>
public class FireRateSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.FireRate;
    }
}
