/*
 * Wanders in a random direction that changes every 1.5 s, and every 2.5 s swells briefly and lays
 * an egg. It moves only while it has a target, but never steers toward it.
 */
using System.Collections;
using UnityEngine;

public class GhostHenEnemy : BaseEnemy {
    public Transform EggPrefab;

    public override IEnumerator AI() {
        var wffu = new WaitForFixedUpdate();
        yield return new WaitForSeconds(1f);

        var lastDirectionChange = Time.time;
        var lastEgg = Time.time;
        var direction = Random.insideUnitCircle.normalized.AsVector3();
        while (Health.IsAlive) {
            yield return wffu;
            if (Target == null) continue;

            if (TimeUtils.Since(lastDirectionChange) > 1.5f) {
                direction = Random.insideUnitCircle.normalized.AsVector3();
                lastDirectionChange = Time.time;
            }

            if (TimeUtils.Since(lastEgg) > 2.5f) {
                // Movement pauses during the 0.25 s swell, before the egg appears at the hen's
                // position.
                yield return SwellThen(0.25f, null, false, false);
                Instantiate(EggPrefab, transform.position, Quaternion.identity);
                lastEgg = Time.time;
            }

            TurnTowards(transform.position + direction, 5f);
            // Steers toward a point 5 units along the current direction, so the heading holds
            // until the next change.
            MoveTowards(transform.position + direction * 5, Acceleration);
        }
    }
}
