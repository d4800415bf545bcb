/*
 * Performs a telegraphed leap attack. Three flashes spread over PreDelay, then ForceCurve-scaled
 * forward and upward acceleration for up to Duration, then a melee slash ahead, then PostDelay.
 * OnCollisionEnter ends the leap early by setting collided when the enemy hits something head-on.
 */
using System.Collections;
using UnityEngine;

public class LeapBehaviour : EnemyBehaviour
{
    public float ForceForward = 30f;
    public float ForceUp = 30f;
    public float Distance = 10f;
    public float Duration = 1f;
    public float PreDelay = 0.25f;
    public float PostDelay = 0.5f;
    public AnimationCurve ForceCurve;
    public float FollowFactor = 0.5f;
    public float SlashOffset = 0.5f;

    bool collided = true;
    bool leaping;
    Vector3 direction;

    /// <summary>
    /// Leaping is allowed only within Distance of the target and within half a unit of its height.
    /// </summary>
    public bool CanLeap()
    {
        if (Enemy.Target == null)
        {
            return false;
        }

        var delta = transform.position - Enemy.Target.position;
        return Enemy.Target != null && delta.magnitude < Distance && Mathf.Abs(delta.y) < 0.5f;
    }

    public IEnumerator Behave()
    {
        if (Enemy.Target == null)
        {
            yield break;
        }

        var animator = GetComponent<EnemyAnimator>();

        direction = Enemy.Target.position - transform.position; direction.y = 0f; direction.Normalize();

        var flashSprite = Enemy.GetComponent<FlashSprite>();
        if (flashSprite != null)
        {
            flashSprite.Flash();
        }

        yield return new WaitForSeconds(PreDelay / 3f);

        if (flashSprite != null)
        {
            flashSprite.Flash();
        }

        yield return new WaitForSeconds(PreDelay / 3f);

        if (flashSprite != null)
        {
            flashSprite.Flash();
        }

        yield return new WaitForSeconds(PreDelay / 3f);

        var start = Time.time;
        var wffu = new WaitForFixedUpdate();
        // Cleared only here. OnCollisionEnter sets it, and it ends the loop below after the
        // current step.
        collided = false;
        leaping = true;

        animator.IsAttacking = true;

        while (TimeUtils.Since(start) < Duration && !collided)
        {
            yield return wffu;

            // Steers toward the target only during the first FollowFactor share of the leap. For
            // example, Duration 1 and FollowFactor 0.5 give 0.5 s of steering, then a fixed
            // heading.
            if (TimeUtils.Since(start) < Duration * FollowFactor)
            {
                direction = Enemy.Target.position - transform.position;
                direction.y = 0f;
                direction.Normalize();
                animator.Direction = direction;
            }

            // ForceCurve is sampled at the leap's progress from 0 to 1 and scales both the forward
            // and the upward force.
            var force = ForceCurve.Evaluate(TimeUtils.Since(start) / Duration);
            Enemy.Rigidbody.AddForce(direction * force * ForceForward + Vector3.up * force * ForceUp, ForceMode.Acceleration);
        }

        // The slash spawns SlashOffset ahead along the final leap direction, whether the leap
        // timed out or hit something.
        var projectile = Singleton<ObjectPoolManager>.Instance.EnemyMelee.Spawn(
            transform.position + direction * SlashOffset, Quaternion.LookRotation(direction), null, true);
        projectile.DamageParent = this;
        animator.IsAttacking = false;

        leaping = false;
        yield return new WaitForSeconds(PostDelay);
    }

    void OnCollisionEnter(Collision other)
    {
        // Collisions outside a leap, and with the Enemies layer, never stop it.
        if (!leaping || other.gameObject.layer == LayerMask.NameToLayer("Enemies"))
        {
            return;
        }
        var contacts = other.contacts;
        foreach (var contact in contacts)
        {
            // Counts only contacts whose normal points back against the leap within about 60° (dot
            // above 0.5). A floor, whose normal points up, does not end the leap.
            if (Vector3.Dot(-direction, contact.normal) > 0.5f)
            {
                collided = true;
                return;
            }
        }
    }
}
