/*
 * Adds extra range to the spell only while it is charged, by registering itself as a modifier on
 * the spell's Range stat. The modifier's result depends on the charged flag, so LateUpdate watches
 * that flag and asks the stat to recompute whenever it flips.
 */
using UnityEngine;
public class ChargeRangeSpellUpgrade : StatLevelSpellUpgrade<float>, IStatModifier<float>
{
    public LevelStat<float> Range;

    private bool wasCharged;

    public override void Apply()
    {
        base.Apply();
        Stats.Range.AddModifier(this);
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Range.Level = this.Level;
    }

    private void LateUpdate()
    {
        if (this.Level == 0)
        {
            return;
        }
        if (Spell.IsCharged != wasCharged)
        {
            Stats.Range.UpdateValue();
        }
        wasCharged = Spell.IsCharged;
    }

    public float ModifyStat(float stat)
    {
        if (!Spell.IsCharged)
        {
            return stat;
        }
        return stat + Range.Value;
    }

    public override LevelStat<float> GetStat()
    {
        return Range;
    }
}
