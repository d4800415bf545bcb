/*
 * Drives a procedural foot. The IK target is detached from the hierarchy so it stays planted. When
 * the desired foot position drifts too far away, a coroutine steps the target there over a fixed
 * duration, lifting it along a curve, snapping the landing point to the ground and playing a
 * footstep near the end. Legs in a shared group take turns, and the body's velocity, smoothed each
 * frame, leads the landing spot slightly. Neither the check nor the step advances while the game
 * is paused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IKLeg : MonoBehaviour
{
    public Transform IKTarget;
    public Transform DesiredPosition;
    public float AllowedDistance = 1;
    public float MoveDuration = 0.5f;
    public AnimationCurve LiftCurve;
    public float LiftScale = 1;
    public IKLeg[] LegGroup;
    public LayerMask GroundMask;
    public float MoveProgress;

    public SoundEffect FootStepSound;

    bool isMoving = false;
    public bool IsMoving => isMoving;
    Vector3 lastPosition;
    Vector3 velocity = Vector3.zero;
    private float lastMove;

    public bool CanMove()
    {
        // A leg may step only when every leg in its group is idle or past half of its own step. If
        // the leg is listed in its own group it counts too, and it is idle whenever Update checks
        // this.
        return LegGroup.All(l => !l.IsMoving || l.MoveProgress > 0.5f);
    }

    // Start is called before the first frame update
    void Start()
    {
        IKTarget.SetParent(null);
        isMoving = false;
    }

    private void OnDestroy()
    {
        if (IKTarget != null)
            Destroy(IKTarget.gameObject);
    }

    private void OnDisable()
    {
        isMoving = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Singleton<GameManager>.Instance.Paused)
            return;
        var delta = transform.position - lastPosition; ;
        if (Time.deltaTime > 0 && delta.magnitude > 0)
            velocity = Vector3.Lerp(velocity, delta /Time.deltaTime, Time.deltaTime * 10); 
        lastPosition = transform.position;

        if (isMoving)
            return;

        var distance = DesiredPosition.position - IKTarget.position;
        // Drift beyond twice the allowed distance forces a step regardless of the group; drift
        // between one and two times it waits for the group. For example, with AllowedDistance 1, a
        // drift of 1.5 steps only if CanMove is true, while a drift of 2.5 always steps.
        if (distance.magnitude > AllowedDistance * 2 || (distance.magnitude > AllowedDistance && CanMove()))
        {
            isMoving = true;

            var futureDistance = (velocity * MoveDuration);
            if (futureDistance.magnitude > AllowedDistance)
                futureDistance = futureDistance.normalized * AllowedDistance;


            StartCoroutine(Move(IKTarget.position));
            lastMove = Time.time;
        }
    }

    IEnumerator Move(Vector3 fromPosition)
    {
        var start = Time.time;
        bool hasPlayedSound = false;
        while (TimeUtils.Since(start) <= MoveDuration)
        {
            if(Singleton<GameManager>.Instance.Paused)
            {
                yield return null;
                continue;
            }
            var progress = TimeUtils.Since(start) / MoveDuration;
            MoveProgress = progress;

            var toPosition = DesiredPosition.position + velocity * 0.05f;
            foreach (var hit in Physics.RaycastAll(toPosition + Vector3.up * 3, Vector3.down, 99, GroundMask, QueryTriggerInteraction.Ignore))
            {
                toPosition = hit.point;
                break;
            }

            var lift = LiftCurve.Evaluate(progress) * LiftScale;
            var position = Vector3.Lerp(fromPosition, toPosition, progress) + Vector3.up * lift;
            IKTarget.position = position;

            if (progress > 0.75f && !hasPlayedSound && FootStepSound != null)
            {
                FootStepSound.Play(IKTarget.position);
                hasPlayedSound = true;
            }
            yield return null;
        }

        isMoving = false; 
        MoveProgress = 0;
    }
}
