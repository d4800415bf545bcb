/*
 * Corpse explosion: finds colliders in Radius around the aim target. It spawns a damage source on
 * each, owned by this spell, then destroys the corpse's health object and returns the corpse to
 * its pool. Explosions are staggered by 0.05 seconds each.
 */
using System.Collections;
using UnityEngine;
public class CorpseExplosionSpell : SimpleSpell {
    public DamageSource DamageSourcePrefab;
    public LayerMask LayerMask;
    [Header("Sound")]
    public SoundEffect CastSoundEffect;
    public override IEnumerator Cast(int chargeIndex) {
        // The area is centred on the aim target marker, not on the player.
        Collider[] hits = Physics.OverlapSphere(Player.Aim.TargetDisplay.position, Stats.Radius.Value, LayerMask);
        CastSoundEffect.Play(Player.Aim.ProjectileSource.position);
        foreach (var hit in hits) {
            var dsPrefab = DamageSourcePrefab;
            Object.Instantiate(dsPrefab, hit.transform.position, dsPrefab.transform.rotation).DamageParent = this;
            var corpse = hit.GetComponent<Corpse>();
            Object.Destroy(corpse.Health.gameObject);
            corpse.Pool.Despawn(corpse);
            // The stagger makes the cast last about 0.05 seconds per corpse.
            yield return new WaitForSeconds(0.05f);
        }
    }
    public bool TickCast() { return true; }
}
