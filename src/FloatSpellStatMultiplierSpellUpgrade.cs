/*
 * Base for upgrades that multiply a float spell stat by a leveled Multiplier. Once applied, it
 * registers itself as a modifier on the stat chosen by GetStat. Each level-up copies the upgrade's
 * level to the multiplier and makes that stat recompute.
 */
using UnityEngine;
public abstract class FloatSpellStatMultiplierSpellUpgrade : SpellUpgrade, IStatModifier<float>
{
    public LevelStat<float> Multiplier;

    public abstract LevelStat<float> GetStat();

    public override int Level
    {
        get => Multiplier.Level;
        set => Multiplier.Level = value;
    }

    public override int MaxLevel => Multiplier.MaxLevel;

    public override void Apply()
    {
        base.Apply();
        GetStat().AddModifier(this);
    }

    public float ModifyStat(float stat)
    {
        return stat * Multiplier.Value;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Multiplier.Level = this.Level;
        GetStat().UpdateValue();
    }
}
