/// <summary>
/// Levels BloodCost, so it expects the owning spell to be a BloodSacrificeSpell.
/// </summary>
public class BloodSacrificeCostSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat() => (Spell as BloodSacrificeSpell).BloodCost;
}
