/// <summary>
/// Levels DamageReduction, which is both the displayed stat and the fraction cut from player damage
/// while the spell is charged: 0.25 turns a delta of -20 into -15. The hook is attached only if the
/// spell has a player when Apply runs.
/// </summary>
public class ChargedDamageReductionSpellUpgrade : StatLevelSpellUpgrade<float>
{
    public LevelStat<float> DamageReduction;

    public override void Apply()
    {
        base.Apply();
        if (Spell.Player != null)
        {
            Spell.Player.Health.BeforeModified += OnBeforePlayerHealthModified;
        }
    }

    private void OnBeforePlayerHealthModified(Health health, DamageInfo damageInfo)
    {
        // Reduces damage only while the spell is charged, and never changes heals.
        if (damageInfo.Delta > 0f || !Spell.IsCharged)
        {
            return;
        }

        damageInfo.Delta *= (1f - DamageReduction.Value);
    }

    public override void LevelUp()
    {
        base.LevelUp();
        DamageReduction.Level = Level;
    }

    public override LevelStat<float> GetStat() => DamageReduction;
}
