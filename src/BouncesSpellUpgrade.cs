/// <summary>
/// Levels the spell's bounce count through the shared stat-upgrade base.
/// </summary>
public class BouncesSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat() => Stats.Bounce;
}
