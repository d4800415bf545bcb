/*
 * The blessing-steal move charges for four seconds, then flies the icon of the player's first
 * blessing from the player into the boss's suck particles. Only if the boss is still alive at the
 * end is the blessing removed, the boss healed by 1000 and the use time recorded. Both timed
 * phases quit early when the boss dies.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

internal class Boss3StealMove : Boss3Move {
    public Boss3StealMove(Boss3 boss, float hpThreshold, float useInterval) : base(boss, hpThreshold, useInterval) {
    }

    public override bool CanUse() {
        // A missing player makes the null-conditional yield null, and the comparison is then
        // false, so the move is never offered without a player who holds a blessing.
        return base.CanUse() && Singleton<RunManager>.Instance.Player?.Blessings.Blessings.Count > 0;
    }

    public override IEnumerator Use() {
        var blessingToDrop = Singleton<RunManager>.Instance.Player?.Blessings.Blessings.FirstOrDefault();
        if (blessingToDrop == null) yield break;

        var emission = boss.SuckParticles.emission;
        boss.ChargeSound.Play(boss.transform.position);
        animator.SetTrigger("Suck");
        // Four-second charge; returning true ends the wait early if the boss dies.
        yield return CoroutineUtils.DurationUpdate(4f, t => {
            if (!Health.IsAlive) {
                return true;
            }

            // t is elapsed seconds, as the flight phase shows by dividing it by its duration, so
            // over four seconds the emission rises to about 400 particles per second and the shake
            // to 0.8.
            emission.rateOverTime = t * 100;
            Singleton<CameraShake>.Instance.Shake(boss.transform.position, t / 5);
            boss.TurnTowards(boss.Target.position);
            return false;
        });
        emission.rateOverTime = 0;

        var icon = blessingToDrop.GetComponent<ShopItem>().Icon;
        // Spawned one unit above the player, the same point the flight starts from.
        var spriteRenderer = Object.Instantiate(boss.SuckIcon, Singleton<RunManager>.Instance.Player.transform.position + Vector3.up, Quaternion.identity);
        var particlesSystem = spriteRenderer.GetComponent<ParticleSystem>();
        spriteRenderer.sprite = icon;
        var iconEmission = particlesSystem.emission;
        var startPosition = Singleton<RunManager>.Instance.Player.transform.position + Vector3.up;
        var flightDuration = 0.78f;
        spriteRenderer.gameObject.SetActive(true);

        Singleton<CameraShake>.Instance.Shake(boss.transform.position);
        Object.Instantiate(boss.NovaSphere, spriteRenderer.transform.position, boss.NovaSphere.rotation);
        yield return CoroutineUtils.DurationUpdate(flightDuration, t => {
            if (!Health.IsAlive) {
                return true;
            }

            var p = boss.SuckTimeCurve.Evaluate(t / flightDuration);
            // p moves from 0 to 1 along SuckTimeCurve; the icon slides from the player to the
            // particles while SuckHeightCurve lifts it by up to 5 units times the curve value,
            // making an arc.
            spriteRenderer.transform.position = Vector3.Lerp(startPosition, boss.SuckParticles.transform.position, p) + Vector3.up * 5 * boss.SuckHeightCurve.Evaluate(p);
            spriteRenderer.transform.localScale = Vector3.one * boss.SuckIconScaleCurve.Evaluate(p);
            return false;
        });
        Object.Instantiate(boss.NovaSphere, spriteRenderer.transform.position, boss.NovaSphere.rotation);
        iconEmission.rateOverDistance = 0;
        // Trail emission stops first; the two-second delayed destroy lets the remaining particles
        // fade.
        Object.Destroy(spriteRenderer.gameObject, 2);
        // The blessing is taken, and the boss healed, only once the icon has reached a living boss.
        if (!Health.IsAlive) yield break;
        Singleton<RunManager>.Instance.Player.Blessings.Remove(blessingToDrop);
        Singleton<CameraShake>.Instance.Shake(boss.transform.position, 2);
        boss.Heal(1000);
        // Set only on a completed steal, so an interrupted steal leaves the last use time
        // unchanged.
        lastUse = Time.time;
    }
}
