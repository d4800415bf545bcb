/// <summary>
/// Levels the spell's Damage stat through the shared stat-level upgrade logic.
/// </summary>
public class DamageSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => Stats.Damage;
}
