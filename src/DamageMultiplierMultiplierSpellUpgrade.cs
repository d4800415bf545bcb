/// <summary>
/// Levels the Multiplier stat of the DamageMultiplierSpell on the same object.
/// </summary>
public class DamageMultiplierMultiplierSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public DamageMultiplierSpell DamageMultiplierSpell { get; private set; }

    public override void OnEnable()
    {
        // GetStat reads this property, so it must be fetched before GetStat can return a stat.
        DamageMultiplierSpell = GetComponent<DamageMultiplierSpell>();
        base.OnEnable();
    }

    public override LevelStat<float> GetStat()
    {
        return DamageMultiplierSpell.Multiplier;
    }
}
