/*
 * Levels the HasteMultiplier of the BerzerkSpell on the same object, which is looked up again
 * whenever this component is enabled.
 */
using UnityEngine;

public class BerzerkHasteSpellUpgrade : StatLevelSpellUpgrade<float>
{
    private BerzerkSpell berzerkSpell;

    public override LevelStat<float> GetStat() => berzerkSpell.HasteMultiplier;

    public override void OnEnable()
    {
        base.OnEnable();
        berzerkSpell = GetComponent<BerzerkSpell>();
    }
}
