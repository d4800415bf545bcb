/// <summary>
/// Levels the TimeScale stat of the SlowMotionSpell on the same object.
/// </summary>
public class SlowMotionTimeScaleSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public override LevelStat<float> GetStat()
    {
        return GetComponent<SlowMotionSpell>().TimeScale;
    }
}
