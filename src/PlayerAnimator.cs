/*
 * Drives the player's sprite animation, facing and arm IK on each physics step. It works from how
 * far the body moved since the last step and where the aim target sits. Speed decides running,
 * which sets the animation name, playback speed, backwards playback and which way the rotation
 * root faces; when idle, the root turns toward the aim instead. Swipe and Shoot play an animator
 * state and zero both arms' IK weights. FixedUpdate eases those weights back toward 1 only once
 * 0.35 seconds have passed since the last such call.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public TurnSpriteAnimator TurnSpriteAnimator;
    public Camera Camera;
    public Transform FlipRoot, RotationRoot, TiltRoot, ProjectileSource, CapeOffset;
    public SpriteRenderer Body;

    public Sprite[] ForwardBodySprites, SideBodySprites, BackBodySprites;
    public float HorizontalTilt = 0.5f, VerticalTilt = 0.5f, TiltSmooth = 8f, TiltDamp = 5f, MaxVerticalTilt = 20f, MaxHorizontalTilt = 20f, CapeOffsetScale = 0.0625f;

    public float[] CapeOffsets = new float[]
    {
        0f, 0f,
        1f, 1f,
        0f, 0f,
        1f, 1f
    };

    Vector3 lastPosition = Vector3.zero, lastTargetPosition = Vector3.right, lerpedTargetPosition = Vector3.right, velocityVelocity = Vector3.zero, lastVelocity = Vector3.zero;

    public Animator RotationAnimator;

    AimAction aim;
    MovementAction movement;

    public LimbIK LeftArm, RightArm;

    void Start()
    {
        aim = GetComponent<AimAction>();
        movement = GetComponent<MovementAction>();
    }

    float tilt;

    float frame;

    void FixedUpdate()
    {
        var aimDirection = aim.TargetDisplay.position - transform.position;
        // Velocity comes from position change per fixed step; for example, 0.05 units in 0.02
        // seconds is 2.5 units per second, which is above 1.5 and so counts as running.
        var velocity = (transform.position - lastPosition) / Time.fixedDeltaTime;
        var acceleration = velocity - lastVelocity;
        var isRunning = velocity.magnitude > 1.5f;

        TurnSpriteAnimator.AnimationName = isRunning ? "run_" : "idle_";

        if (isRunning)
        {
            // Running against the aim, with a cosine below -0.25 (more than about 104 degrees
            // apart), plays the run backwards.
            TurnSpriteAnimator.Backwards = (Vector3.Dot(aimDirection.normalized, velocity.normalized) < -0.25f);
        }

        // The cape bobs by the table entry for the current sprite frame, wrapping by modulo; for
        // example, frame 3 gives 1 times 0.0625 units up.
        CapeOffset.localPosition = Vector3.Lerp(CapeOffset.localPosition, Vector3.up * CapeOffsets[TurnSpriteAnimator.Frame % CapeOffsets.Length] * CapeOffsetScale, Time.fixedDeltaTime * 10f);

        velocityVelocity -= velocityVelocity * TiltDamp * Time.fixedDeltaTime;
        velocityVelocity += acceleration * Time.fixedDeltaTime;

        // Tilt follows world-X speed, clamped to plus or minus MaxHorizontalTilt. Below, it is
        // scaled by how closely the root's right axis lines up with world forward.
        tilt = Mathf.Lerp(tilt, Mathf.Clamp(velocity.x * HorizontalTilt, -MaxHorizontalTilt, MaxHorizontalTilt), Time.fixedDeltaTime * 40f);

        var dot = Mathf.Abs(Vector3.Dot(RotationRoot.right, Vector3.forward));
        TurnSpriteAnimator.Tilt = Mathf.Clamp(tilt * dot, -MaxHorizontalTilt, MaxHorizontalTilt);
        // While running, playback speed is a tenth of movement speed, so 15 units per second plays
        // at 1.5.
        TurnSpriteAnimator.TimeScale = isRunning ? (velocity.magnitude * 0.1f) : 1f;

        var lookVelocity = Vector3Utils.FlatY(velocity);

        if (Vector3.Dot(lookVelocity.normalized, aimDirection.normalized) < 0.1f)
        {
            lookVelocity *= -1f;
        }

        aimDirection.y = 0f;

        if (isRunning)
        {
            // While running, the root faces the last move rotated -15 degrees about Y, and flips
            // that when playing backwards.
            RotationRoot.forward = Vector3.Slerp(RotationRoot.forward, Quaternion.Euler(0, -15f, 0) * movement.LastMove.normalized * (TurnSpriteAnimator.Backwards ? -1f : 1f), Time.fixedDeltaTime * 10f);
        }
        else
        {
            RotationRoot.forward = Vector3.Slerp(RotationRoot.forward, aimDirection.normalized, Time.fixedDeltaTime * 10f);
        }

        RotationAnimator.SetBool("IsRunning", isRunning);

        lastPosition = transform.position;
        lastTargetPosition = aim.TargetDisplay.position;
        lastVelocity = velocity;

        // The IK weights climb back toward 1 only after 0.35 seconds without Swipe or Shoot,
        // leaving the arms to the animation in the meantime.
        if (TimeUtils.Since(lastIKOverride) > 0.35)
        {
            RightArm.solver.IKPositionWeight = Mathf.Lerp(RightArm.solver.IKPositionWeight, 1f, Time.fixedDeltaTime * 4f);
            RightArm.solver.IKRotationWeight = Mathf.Lerp(RightArm.solver.IKRotationWeight, 1f, Time.fixedDeltaTime * 4f);
            LeftArm.solver.IKPositionWeight = Mathf.Lerp(LeftArm.solver.IKPositionWeight, 1f, Time.fixedDeltaTime * 4f);
            LeftArm.solver.IKRotationWeight = Mathf.Lerp(LeftArm.solver.IKRotationWeight, 1f, Time.fixedDeltaTime * 4f);
        }
    }

    float lastIKOverride = 0f;

    public void Swipe(int swipeIndex)
    {
        if (swipeIndex % 2 == 0)
        {
            RotationAnimator.Play("Swipe Left", 0, 0f);
        }
        else
        {
            RotationAnimator.Play("Swipe Right", 0, 0f);
        }

        RightArm.solver.IKPositionWeight = 0f;
        RightArm.solver.IKRotationWeight = 0f;
        LeftArm.solver.IKPositionWeight = 0f;
        LeftArm.solver.IKRotationWeight = 0f;

        lastIKOverride = Time.time;
    }

    public void Shoot()
    {
        RotationAnimator.Play("Shoot 1", 0, 0f);

        RightArm.solver.IKPositionWeight = 0f;
        RightArm.solver.IKRotationWeight = 0f;
        LeftArm.solver.IKPositionWeight = 0f;
        LeftArm.solver.IKRotationWeight = 0f;

        lastIKOverride = Time.time;
    }
}
