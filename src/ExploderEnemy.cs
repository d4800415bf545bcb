/*
 * An enemy that walks at the player and dies on contact, and whose death swells for half a second
 * and then releases an explosion. Death runs through the Explode coroutine instead of ending at
 * once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class ExploderEnemy : BaseEnemy {
    [Header("Explosion")]
    public float ExplodeDistance = 1.5f;
    public float ExplodeDamage = 50;
    public DamageSource ExplosionPrefab;

    public override void OnDeath(DamageInfo damageInfo) {
        StartCoroutine(Explode(damageInfo));
    }

    IEnumerator Explode(DamageInfo damageInfo) {
        // The token keeps the dying enemy from taking damage during the swell; heavy drag stops it
        // in place.
        Health.AddInvulnerableToken(this);

        EnemyAnimator.IsAttacking = true;
        Rigidbody.drag = 20;

        FlashSprite.Flash();
        yield return SwellThen(0.5f, ignoreAlive: true);

        Health.RemoveInvulnerableToken(this);
        var source = Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
        source.SetDamage(ExplodeDamage);
        source.Initialize();
        source.DamageParent = this;
        // The base death runs only after the explosion is spawned and parented to this enemy.
        base.OnDeath(damageInfo);
    }

    public override IEnumerator AI() {
        var wffu = new WaitForFixedUpdate();
        yield return new WaitForSeconds(1f);
        EnemyAnimator.IsAttacking = false;
        while (Health.IsAlive) {
            yield return wffu;
            if (Target == null) continue;
            TurnTowards(Target.position, 5f);
            // Closing within ExplodeDistance kills it, which triggers the explosion through
            // OnDeath.
            if (TargetDelta.magnitude < ExplodeDistance) {
                Kill();
                break;
            }
            MoveTowards(Target.position, Acceleration);
        }

    }
}
