/*
 * Base for upgrades that scale an int spell stat by a leveled float. It registers as a modifier on
 * enable and rounds the product to the nearest int, so 3 times 1.6 gives 4.8, which becomes 5.
 * Each level-up copies the upgrade's level to Multiply and recomputes the stat.
 */
using UnityEngine;
public abstract class IntSpellStatMultiplyUpgrade : SpellUpgrade, IStatModifier<int>
{
    public LevelStat<float> Multiply;

    public override int Level
    {
        get => Multiply.Level;
        set => Multiply.Level = value;
    }

    public override int MaxLevel => Multiply.MaxLevel;

    public abstract LevelStat<int> GetStat();

    public override void OnEnable()
    {
        base.OnEnable();
        GetStat().AddModifier(this);
    }

    public int ModifyStat(int stat)
    {
        return Mathf.RoundToInt(stat * Multiply.Value);
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Multiply.Level = this.Level;
        GetStat().UpdateValue();
    }
}
