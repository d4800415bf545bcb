/// <summary>
/// Levels Jumps, so it expects the owning spell to be a ChainLightningSpell.
/// </summary>
public class ChainLightningJumpsSpellUpgrade : StatLevelSpellUpgrade<int>
{
    public override LevelStat<int> GetStat()
    {
        return (Spell as ChainLightningSpell).Jumps;
    }
}
