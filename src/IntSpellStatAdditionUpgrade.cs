/*
 * Base for upgrades that add a leveled amount to an int spell stat. Enabling registers it as a
 * modifier on the stat from GetStat. Each level-up copies the upgrade's level to Add and
 * recomputes the stat.
 */
using UnityEngine;
public abstract class IntSpellStatAdditionUpgrade : SpellUpgrade, IStatModifier<int>
{
    public LevelStat<int> Add;

    public override int Level
    {
        get => Add.Level;
        set => Add.Level = value;
    }

    public override int MaxLevel => Add.MaxLevel;

    public abstract LevelStat<int> GetStat();

    public override void OnEnable()
    {
        base.OnEnable();
        GetStat().AddModifier(this);
    }

    public int ModifyStat(int stat)
    {
        return stat + Add.Value;
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Add.Level = this.Level;
        GetStat().UpdateValue();
    }
}
