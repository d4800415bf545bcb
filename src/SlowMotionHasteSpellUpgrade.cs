/// <summary>
/// Levels the Haste stat of the SlowMotionSpell on the same object.
/// </summary>
public class SlowMotionHasteSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return GetComponent<SlowMotionSpell>().Haste;
    }
}
