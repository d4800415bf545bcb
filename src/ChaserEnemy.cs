/*
 * A melee enemy that chases the player and, when close with a clear line of sight, recoils
 * backward and then leaps into a melee strike. Leap checks start at a random offset so groups do
 * not leap in step.
 */
using System.Collections;
using UnityEngine;

public class ChaserEnemy : BaseEnemy {
    public float LeapDistance = 5f;
    public float BackLeapForce = 5f;
    public SoundEffect BeforeJumpSoundEffect;


    public override IEnumerator AI() {
        var wffu = new WaitForFixedUpdate();
        yield return new WaitForSeconds(1f);
        // Pushing the reference up to 0.5 s into the future delays the first check by 0.25 to 0.75
        // s.
        var lastLeapCheck = Time.time + (Random.value * 0.5f);
        while (Health.IsAlive) {
            yield return wffu;
            if (Target == null) continue;
            TurnTowards(Target.position, 5f);

            // The reference only moves after a leap, so once the window has passed the check runs
            // on every physics tick until a leap happens.
            if (Time.time - lastLeapCheck > 0.25f) {
                if (TargetDelta.magnitude < LeapDistance && HasLineOfSightTo(Target.position)) {
                    EnemyAnimator.IsAttacking = true;
                    if (BeforeJumpSoundEffect != null && transform != null) {
                        BeforeJumpSoundEffect.Play(transform.position);
                    }
                    // An impulse away from the player makes the recoil before the lunge.
                    Rigidbody.AddForce(-TargetDelta.normalized * BackLeapForce, ForceMode.Impulse);
                    var leapMeleeDirection = TargetDelta;
                    EnemyAnimator.Direction = leapMeleeDirection.FlatY().normalized;
                    yield return new WaitForSeconds(0.25f);
                    // Jump length is clamped between 3 and LeapDistance, so a player 1.5 units
                    // away still gets a 3-unit lunge; the melee uses the direction captured before
                    // the wind-up.
                    yield return JumpTowards(Target.position, Mathf.Clamp(TargetDelta.magnitude, 3.0f, LeapDistance), () => Melee(leapMeleeDirection.normalized));
                    yield return new WaitForSeconds(0.25f);
                    lastLeapCheck = Time.time + (Random.value * 0.1f);
                    continue;
                }
            }

            EnemyAnimator.IsAttacking = false;
            MoveTowards(Target.position, Acceleration);
        }
    }
}
