/*
 * Multiplies the spell's Charges stat and describes its level-up as going from the current charge
 * count to infinite.
 */
using UnityEngine;
public class InfiniteChargesSpellUpgrade : IntSpellStatMultiplyUpgrade
{
    public override LevelStat<int> GetStat()
    {
        return Stats.Charges;
    }

    public override string GetLevelUpDescription()
    {
        return Stats.Charges.FormatLevelValue(Stats.Charges.Level) + " -> Infinite";
    }
}
