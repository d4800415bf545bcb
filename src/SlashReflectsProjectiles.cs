/*
 * Makes every slash and omni-slash of the slash spell reflect projectiles. It does this by setting
 * the flag on the spawned damage source, treated as a DamageSphere.
 */
using UnityEngine;
public class SlashReflectsProjectiles : SpellUpgrade
{
    public SingleUnityLayer Layer;

    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public override void Apply()
    {
        base.Apply();
        var slashSpell = GetComponent<SlashSpell>();
        slashSpell.Slashed += OnSpellSlashed;
        slashSpell.OmniSlashed += OnSpellSlashed;
    }

    private void OnSpellSlashed(DamageSource damageSource)
    {
        (damageSource as DamageSphere).ReflectsProjectiles = true;
    }
}
