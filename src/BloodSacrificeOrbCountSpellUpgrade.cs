/// <summary>
/// Levels OrbCount, so it expects the owning spell to be a BloodSacrificeSpell.
/// </summary>
public class BloodSacrificeOrbCountSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat() => (Spell as BloodSacrificeSpell).OrbCount;
}
