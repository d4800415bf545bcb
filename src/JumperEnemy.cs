/*
 * Jumping enemy. After a 2 s delay it turns toward the target each physics step. Once more than a
 * second has passed since its last landing, it calls JumpTowards with JumpLength. The landing
 * callback shakes the camera, spawns a LandEffect that deals LandDamage, and restarts the timer.
 * Between jumps it moves at half acceleration.
 */
using System.Collections;
using UnityEngine;

public class JumperEnemy : BaseEnemy
{
    [Header("Jumping")]
    public DamageSource LandEffect;
    public float LandDamage = 50f;
    public float JumpLength = 8f;

    public override IEnumerator AI()
    {
        var wffu = new WaitForFixedUpdate();

        yield return new WaitForSeconds(2f);

        var lastLand = Time.time;
        while (Health.IsAlive)
        {
            yield return wffu;

            TurnTowards(Target.position, 15f);
            if (TimeUtils.Since(lastLand) > 1f)
            {
                yield return JumpTowards(Target.position, JumpLength, () =>
                {
                    Singleton<CameraShake>.Instance.Shake(transform.position);
                    var landEffect = Instantiate(LandEffect, transform.position, LandEffect.transform.rotation);
                    landEffect.DamageParent = this;
                    landEffect.Initialize();
                    landEffect.SetDamage(LandDamage);
                    lastLand = Time.time;
                });
            }
            else
            {
                MoveTowards(Target.position, Acceleration * 0.5f);
            }
        }
    }
}
