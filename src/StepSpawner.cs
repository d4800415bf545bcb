/*
 * Each time SourceTransform is at least Distance in a straight line from the last step point,
 * spawns a damage source from Prefab, from the pool, or both. Each spawned source gets this
 * component as its damage parent and is initialised, and an optional sound plays. The step point
 * moves only when a step fires, so with Distance 0.5, two moves of 0.3 in the same direction fire
 * on the second.
 */
using UnityEngine;

public class StepSpawner : DamageSource
{
    public DamageSource Prefab;

    [Header("Sound")]
    public SoundEffect SoundEffect;
    public DamageSourcePool DamageSourcePool;
    public Transform SourceTransform;

    public float Distance = 0.5f;
    public float Volume = 1f;
    public float Pitch = 1f;

    private Vector3 lastPosition;

    void Start()
    {
        // SourceTransform must be assigned before Start.
        lastPosition = SourceTransform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if ((SourceTransform.position - lastPosition).magnitude >= Distance)
        {
            if (Prefab != null)
            {
                DamageSource ds = Instantiate(Prefab, SourceTransform.position, Prefab.transform.rotation);
                ds.DamageParent = this;
                ds.Initialize();
            }

            if (DamageSourcePool != null)
            {
                DamageSource source = DamageSourcePool.Spawn(SourceTransform.position, null, true);
                source.DamageParent = this;
                source.Initialize();
            }

            if (SoundEffect != null)
                SoundEffect.Play(SourceTransform.position, Volume, Pitch);
            lastPosition = SourceTransform.position;
        }
    }
}
