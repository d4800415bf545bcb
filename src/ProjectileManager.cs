/*
 * Simulates, draws and collides every FastProjectile in one shared list. Update advances age and
 * position and draws the list in instanced batches. FixedUpdate first consumes the spherecast
 * results scheduled on the previous physics step, applying damage, pushback and hit effects. It
 * then culls flagged or expired projectiles and schedules fresh spherecasts for the survivors.
 * Result index i belongs to projectiles[i]: removal happens only after results are consumed, and
 * Create only appends.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

public class ProjectileManager : Singleton<ProjectileManager> {
  public Mesh ProjectileMesh;
  public Material ProjectileMaterial;
  public LayerMask ProjectileHitMask;
  public float Pushback = 20f;

  public List<FastProjectile> Projectiles => projectiles;

  List<FastProjectile> projectiles = new List<FastProjectile>();

  /// <summary>
  /// Holds one batch of instance matrices. Update draws at most 1023 projectiles per
  /// RenderMeshInstanced call and reuses this array for each batch.
  /// </summary>
  Matrix4x4[] matrices = new Matrix4x4[1023];

  int frame;

  JobHandle collisionJobHandle;
  NativeArray<RaycastHit> collisionResults;
  NativeArray<SpherecastCommand> collisionCommands;
  bool hasCollisionJob;

  int collisionStride = 2;

  void OnDestroy() {
    // The job may still be writing into the persistent arrays, so it is completed before they are
    // disposed.
    collisionJobHandle.Complete();
    if (collisionResults.IsCreated) {
      collisionResults.Dispose();
    }
    if (collisionCommands.IsCreated) {
      collisionCommands.Dispose();
    }
  }

  void Update() {
    float deltaTime = Time.deltaTime;
    RenderParams rp = new RenderParams(ProjectileMaterial);

    for (int i = 0; i < projectiles.Count; i += 1023) {
      int start = i;
      int end = Mathf.Min(start + 1023, projectiles.Count);
      int count = end - start;
      if (count == 0) {
        continue;
      }

      for (int j = 0; j < count; j++) {
        FastProjectile projectile = projectiles[j + i];
        projectile.Age += deltaTime;
        projectile.Position += projectile.Velocity * deltaTime;
        float age = projectile.Age;
        float lifespan = projectile.Lifespan;
        // flash falls from 1 to 0 over the first 1/9 s, and die falls from 1 to 0 over the last
        // tenth of the lifespan. With lifespan 1 and age 0.95, die is 0.5 and flash is 0. At age 0
        // the X scale is 3 and Z is 2.
        float flash = 1f - Mathf.Clamp01(age * 9f);
        float dieTime = lifespan * 0.9f;
        float dieSpan = lifespan - dieTime;
        float die = 1f - Mathf.Clamp01((age - dieTime) / dieSpan);
        float wobble = Mathf.Sin(age * 10) * 0.25f;
        matrices[j] = Matrix4x4.TRS(projectile.Position, projectile.Rotation, new Vector3(die + flash * 2 + wobble, 1, die + flash - wobble));
      }

      Graphics.RenderMeshInstanced(ref rp, ProjectileMesh, 0, matrices, count);
    }
  }

  void FixedUpdateJobs() {
    if (hasCollisionJob) {
      collisionJobHandle.Complete();
      for (int i = 0; i < collisionResults.Length; i++) {
        RaycastHit raycastHit = collisionResults[i];
        // A result with no collider means the cast hit nothing. Any hit removes the projectile and
        // plays the hit effect, but only a HitBox collider takes damage and pushback.
        if (raycastHit.collider == null) { continue; }
        FastProjectile projectile = projectiles[i];
        projectile.Remove = true;

        if (raycastHit.collider.TryGetComponent<HitBox>(out HitBox hitBox)) {
          DamageInfo damageInfo = new DamageInfo {
            Type = DamageType.Physical,
            Delta = -projectile.Damage,
            Source = projectile,
            HitBox = hitBox,
            Position = projectile.Position,
          };
          hitBox.DoDamage(damageInfo);

          raycastHit.collider.attachedRigidbody?.AddForceAtPosition(projectile.Forward * Pushback, projectile.Position, ForceMode.Impulse);
        }

        Singleton<EffectsManager>.Instance.ProjectileHit(projectile.Position, projectile.Velocity, projectile.Forward, ColorUtils.Pink);
      }
      if (collisionResults.IsCreated) {
        collisionResults.Dispose();
      }
      if (collisionCommands.IsCreated) {
        collisionCommands.Dispose();
      }
      hasCollisionJob = false;
    }
    if (projectiles.Count > 0) {
      foreach (FastProjectile projectile in projectiles) {
        if (projectile.Remove || projectile.Age > projectile.Lifespan) {
          projectile.Remove = true;
          Singleton<EffectsManager>.Instance.RemoveProjectile(projectile);
        }
      }
      projectiles.RemoveAll(p => p.Remove);

      // Both arrays are sized to the list after culling. They are Persistent so they survive until
      // the next FixedUpdate reads them, and they are disposed there or in OnDestroy.
      collisionCommands = new NativeArray<SpherecastCommand>(projectiles.Count, Allocator.Persistent);
      collisionResults = new NativeArray<RaycastHit>(projectiles.Count, Allocator.Persistent);

      for (int i = 0; i < projectiles.Count; i++) {
        FastProjectile projectile = projectiles[i];
        // Casts a 0.4 radius sphere 0.2 units ahead along Forward from the current position.
        collisionCommands[i] = new SpherecastCommand(projectile.Position,
                                                     0.4f,
                                                     projectile.Forward,
                                                     0.2f,
                                                     ProjectileHitMask);
      }

      collisionJobHandle = SpherecastCommand.ScheduleBatch(collisionCommands, collisionResults, 64);
      hasCollisionJob = true;
    }
  }

  void FixedUpdate() {
    FixedUpdateJobs();
  }

  public FastProjectile Create(Vector3 position, Vector3 force, float lifespan, float damage) {
    FastProjectile proj = new FastProjectile {
      Position = position,
      Velocity = force,
      Rotation = Quaternion.LookRotation(force.normalized, Vector3.up),
      Forward = force.normalized,
      Age = 0,
      Lifespan = lifespan,
      Damage = damage
    };
    projectiles.Add(proj);
    Singleton<EffectsManager>.Instance.AddProjectile(proj);
    return proj;
  }
}
