/// <summary>
/// Levels the spell's Cooldown stat through the shared stat-level upgrade logic.
/// </summary>
public class CooldownSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return Stats.Cooldown;
    }
}
