/*
 * A pooled corpse sprite: each spawn flips it horizontally at random, and each despawn clears its
 * Health link.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Corpse : MonoBehaviour, IPoolObject<Corpse> {
    public Health Health = null;
    public SpriteRenderer SpriteRenderer;

    private ObjectPool<Corpse> pool = null;
    public ObjectPool<Corpse> Pool {
        get => pool;
        set => pool = value;
    }

    public void Despawn() {
        Health = null;
    }

    public void Initialize() {
    }

    public void Spawn() {
        SpriteRenderer.flipX = Random.value < .5f;
    }
}
