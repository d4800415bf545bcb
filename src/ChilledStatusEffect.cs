/*
 * A status effect that tints its entity cyan and brakes its Rigidbody on each physics step; live
 * instances are tracked in a shared static list.
 */
using System.Collections.Generic;
using UnityEngine;
public class ChilledStatusEffect : StatusEffect
{
    public static List<ChilledStatusEffect> AllChilledStatusEffects = new List<ChilledStatusEffect>();
    public float Damp = 5f;
    public override Sprite Icon => Singleton<IconManager>.Instance.ChilledStatusEffect;

    private Rigidbody rigidbody;
    public override void Apply(Entity entity)
    {
        AllChilledStatusEffects.Add(this);
        overlayColorModifier.Color = ColorUtils.Alpha(ColorUtils.Cyan, 0.5f);
        rigidbody = entity.GetComponent<Rigidbody>();
        base.Apply(entity);
    }

    public override void Remove()
    {
        base.Remove();
        AllChilledStatusEffects.Remove(this);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if(Damp != 0 && rigidbody != null)
        {
            // Acceleration opposite to velocity and proportional to Damp: at Damp 5 and 4 m/s the
            // entity is slowed by 20 m/s², whatever its mass.
            rigidbody.AddForce(rigidbody.velocity * -Damp, ForceMode.Acceleration);
        }
    }
}
