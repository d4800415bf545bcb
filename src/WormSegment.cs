/*
 * One worm body piece that mirrors its position and scale in cached fields and picks its sprite
 * from the direction of motion. The Position and LocalScale setters write the transform at once
 * and cache it on first use, so they work before Start runs. On death, its colliders are disabled
 * and the dead sprite is shown.
 */
using UnityEngine;

public class WormSegment : MonoBehaviour
{
    public DamageSource DamageSource;
    public Sprite DeadSprite;
    public Sprite ForwardSprite;
    public Sprite BackwardSprite;
    public SpriteRenderer SpriteRenderer;
    public Health Health;

    private Transform cachedTransform;
    private Vector3 position;
    private Vector3 localScale;

    private bool lastFlipX;
    private Sprite lastSprite;

    public Vector3 Position
    {
        get { return position; }
        set
        {
            position = value;
            if (cachedTransform == null)
                cachedTransform = transform;
            cachedTransform.position = value;
        }
    }
    public Vector3 LocalScale { get { return localScale; } 
        set
        {
            localScale = value;
            if (cachedTransform == null)
                cachedTransform = transform;
            cachedTransform.localScale = value;
        }
    }

    private void Start()
    {
        // Start reloads the cached fields from the transform.
        position = transform.position;
        localScale = transform.localScale;
        if (cachedTransform == null)
            cachedTransform = transform;

        Health.Died += (Health h, DamageInfo di) =>
        {
            foreach (Collider collider in GetComponents<Collider>())
                collider.enabled = false;
            SpriteRenderer.sprite = DeadSprite;
        };
    }

    public void UpdateDirection(Vector3 direction)
    {
        // Negative x flips the sprite; an x of exactly zero counts as unflipped.
        bool flipX = direction.x < 0f;

        // The renderer is written only when the flip state changes.
        if (flipX != lastFlipX)
            SpriteRenderer.flipX = flipX;

        lastFlipX = flipX;

        // Positive z shows the back sprite, otherwise the front one. A dead segment always uses
        // DeadSprite.
        Sprite sprite = direction.z > 0f ? BackwardSprite : ForwardSprite;
        if (!Health.IsAlive)
            sprite = DeadSprite;

        if (lastSprite != sprite)
            SpriteRenderer.sprite = sprite;

        lastSprite = sprite;
    }
}
