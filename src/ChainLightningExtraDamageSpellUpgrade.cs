/// <summary>
/// Levels ExtraDamagePerJump, so it expects the owning spell to be a ChainLightningSpell.
/// </summary>
public class ChainLightningExtraDamageSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return (Spell as ChainLightningSpell).ExtraDamagePerJump;
    }
}
