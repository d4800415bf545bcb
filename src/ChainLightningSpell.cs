/*
 * Chain lightning: each cast sweeps a sphere along the aim direction and damages the nearest
 * living HitBox not hit yet. It then repeats from that target for up to Jumps times. The hit
 * points build a LineRenderer polyline that Update fades out through FlashCurve over FadeDuration
 * after the last hit. A cast that hits nothing gives its charge back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class ChainLightningSpell : RepeatedSpell, ISpellInfoStat {
    public float BeamRadius = 5f;
    public LayerMask LayerMask;
    public LineRenderer LineRenderer;
    public AnimationCurve FlashCurve;
    public float FadeDuration = 0.5f;
    public SoundEffect CastSound;
    public SoundEffect BounceSound;
    public LevelStat<int> Jumps;
    public LevelStat<float> ExtraDamagePerJump;
    public Color Color;
    /// <summary>
    /// Time of the latest hit; Update measures the fade from here.
    /// </summary>
    private float lastHit;
    private bool hitSomething;
    public override void Update() {
        base.Update();
        if (!LineRenderer.enabled) { return; }
        // Fraction of the fade done, e.g. 0.25 seconds into a 0.5 second fade gives 0.5 as the
        // curve input.
        float delta = TimeUtils.Since(lastHit) / FadeDuration;
        if (delta > 1f) {
            LineRenderer.enabled = false;
            return;
        }
        
        LineRenderer.widthMultiplier = FlashCurve.Evaluate(delta);
    }
    public override IEnumerator Cast(int chargeIndex) {
        LineRenderer.widthMultiplier = 1f;
        var position = Player.Aim.ProjectileSource.position;
        var aimDirection = Player.Aim.AimDirection;
        float range = Stats.Range.Value;
        var hits = new List<Collider>();
        // The line starts with the muzzle and a point half a unit ahead; a count of 2 later means
        // no target was found.
        var positions = new List<Vector3>() { position, position + aimDirection * 0.5f };
        bool hasPlayedSound = false;

        
        Singleton<EffectsManager>.Instance.MuzzleFlash(position, aimDirection, aimDirection, Color);
        // Each jump sweeps from the last hit point in the original aim direction, one unit shorter
        // than the jump before, and takes the nearest living target not hit yet.
        for (int i = 0; i < Jumps.Value; i++) {
            var hitTuple = Physics.SphereCastAll(position, BeamRadius, aimDirection, range, LayerMask, QueryTriggerInteraction.Collide)
                                  .Select(rch => (rch, rch.collider.GetComponent<HitBox>()))
                                  .Where(hit => hit.Item2 != null && hit.Item2.Health != null && hit.Item2.Health.IsAlive && !hits.Contains(hit.rch.collider))
                                  .OrderBy(hit => hit.rch.distance).FirstOrDefault();
            if (hitTuple.Item2 != null) {
                hits.Add(hitTuple.rch.collider);
                positions.Add(hitTuple.Item2.transform.position + Vector3.up);
                LineRenderer.positionCount = positions.Count;
                LineRenderer.SetPositions(positions.ToArray());
                
                position = hitTuple.Item2.transform.position + Vector3.up;
                // hits.Count already includes this target, so with Damage 10 and
                // ExtraDamagePerJump 2 the first hit deals 12 and the second 14.
                var damageInfo = new DamageInfo() { Source = this, Delta = -Stats.Damage.Value - ExtraDamagePerJump.Value * hits.Count, HitBox = hitTuple.Item2, Type = DamageType.Electric, Position = position, ChargeIndex = chargeIndex };
                hitTuple.Item2.DoDamage(damageInfo);
                Singleton<EffectsManager>.Instance.ProjectileHit(position, hitTuple.rch.normal, hitTuple.rch.normal, Color);
                Singleton<CameraShake>.Instance.Shake(Player.transform.position, (0.2f));
                // The cast sound plays on the first hit only; every later jump plays the bounce
                // sound.
                if (!hasPlayedSound) {
                    CastSound.Play(position);
                    hasPlayedSound = true;
                } else {
                    BounceSound.Play(position);
                }
                
                lastHit = Time.time;
                LineRenderer.enabled = true;
                hitSomething = true;
                range -= 1;
                // The short wait between jumps lets each segment show before the next is added.
                yield return new WaitForSeconds(0.03f);
            } else {
                // The line is hidden only when the chain found nothing at all; a partial chain
                // stays visible to fade.
                if (positions.Count == 2) {
                    LineRenderer.enabled = false;
                }
                break;
            }
        }
        if (hits.Count == 0) {
            // A cast that hit nothing refunds one charge.
            RestoreCharges(1);
            yield return new WaitForSeconds(0.1f);
        }
    }
    public List<StatInfo> GetSpellStatInfos() {
        List<StatInfo> statInfos = new List<StatInfo>();
        statInfos.Add(SpellStats.GetStatInfo<int>("spell_upgrade_chain_lightning_jumps", Jumps));
        return statInfos;
    }
}
