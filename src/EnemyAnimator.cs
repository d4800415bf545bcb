/*
 * Plays walk or attack sprite frames at a rate scaled by how fast the object moves, and flips or
 * turns the sprite toward Direction. All state is local and updated each frame.
 */
using UnityEngine;

public class EnemyAnimator : MonoBehaviour {
    public float FrameRate = 10;
    public float AttackFrameRate = 10;
    public Sprite[] WalkFrames;
    public Sprite[] AttackFrames;
    public SpriteRenderer SpriteRenderer;
    public Transform RotationRoot;
    public Vector3 Direction = Vector3.right;
    public bool FlipToDirection = true;
    public bool IsAttacking;

    private float frameTime = 0;
    private Vector3 lastPosition;

    private void OnEnable() {
        lastPosition = transform.position;
    }

    private void Update() {
        var frames = IsAttacking ? AttackFrames : WalkFrames;
        if (frames == null || frames.Length == 0 || Time.deltaTime == 0) return;

        var delta = transform.position - lastPosition;
        // Standing still still animates at a quarter rate (0.25); at 10 units per second the
        // factor is 1.25; it is capped at 10.
        var speed = Mathf.Clamp((delta.magnitude / Time.deltaTime) * 0.1f + 0.25f, 0, 10);
        var targetFrameRate = IsAttacking ? AttackFrameRate : FrameRate;
        frameTime += Time.deltaTime * targetFrameRate * speed;
        // frameTime keeps counting across walk and attack, so switching sets continue from the
        // same count modulo the new set's length.
        var frameIndex = Mathf.Max(0, Mathf.FloorToInt(frameTime) % frames.Length);
        SpriteRenderer.sprite = frames[frameIndex];

        if (FlipToDirection) {
            // Flips whenever Direction points toward negative x.
            SpriteRenderer.flipX = Vector3.Dot(Vector3.right, Direction) < 0;
        }

        if (RotationRoot != null && Direction.magnitude > 0.1f) {
            RotationRoot.forward = Vector3.Slerp(RotationRoot.forward, Direction.normalized, Time.deltaTime * 10);
        }

        lastPosition = transform.position;
    }
}
