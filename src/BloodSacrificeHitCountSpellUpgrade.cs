/// <summary>
/// Levels HitCount, so it expects the owning spell to be a BloodSacrificeSpell.
/// </summary>
public class BloodSacrificeHitCountSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat() => (Spell as BloodSacrificeSpell).HitCount;
}
