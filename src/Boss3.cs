/*
 * Runs a three-part boss encounter as one coroutine: an intro that waits until the player comes
 * within 15 units or lands a hit, then a fight loop that closes distance and picks random moves,
 * then a death sequence ending on the success screen. The move objects call back into this
 * component for its public parts, sounds, curves and the Meteor coroutine. Player control and the
 * camera source are taken by the boss during the intro and the death sequence and handed back in
 * between.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

public class Boss3 : Boss {
    public Transform Head;
    public Transform HeadAssembly;
    public Transform Body;

    [Header("Spawn")]
    public BaseEnemy ShooterEnemy;
    public BaseEnemy RailerEnemy;
    public BaseEnemy TriShooterEnemy;
    public Transform NovaSphere;

    [Header("Meteor")]
    public DamageSource MeteorPrefab;

    [Header("Suck")]
    public ParticleSystem SuckParticles;
    public SpriteRenderer SuckIcon;
    public AnimationCurve SuckTimeCurve;
    public AnimationCurve SuckHeightCurve;
    public AnimationCurve SuckIconScaleCurve;

    [Header("Audio")]
    public SoundEffect ChargeSound;
    public SoundEffect ExplosionSound;

    public override IEnumerator AI() {
        var wffu = new WaitForFixedUpdate();
        var animator = GetComponent<Animator>();

        Target = Singleton<RunManager>.Instance.Player.transform;

        // Leaves the wait as soon as the boss takes any damage, so a ranged attack from beyond 15
        // units also starts the fight.
        while (Vector3.Distance(Target.position, transform.position) > 15 && Health.Amount == Health.Max) {
            yield return wffu;
        }

        Singleton<RunManager>.Instance.Player.DisablePlayerAction();
        Singleton<CameraFollow>.Instance.Source = transform;

        yield return new WaitForSeconds(0.5f);

        var startForward = transform.forward;
        var endForward = (Target.position - transform.position).normalized;
        // Turns the boss to face the player over one second, with SmoothStep easing the rotation
        // in and out; the callback returns false so it never ends early.
        yield return CoroutineUtils.DurationFixedUpdate(1f, t => {
            transform.forward = Vector3.Slerp(startForward, endForward, Mathf.SmoothStep(0, 1, t));
            return false;
        });

        animator.SetTrigger("Roar");
        AggroSound.Play(transform.position);
        ChargeSound.Play(transform.position);
        // Ten shakes 0.1 s apart make about one second of roar before control returns.
        for (var i = 0; i < 10; i++) {
            Singleton<CameraShake>.Instance.Shake(transform.position, 2f);
            yield return new WaitForSeconds(0.1f);
        }

        Singleton<CameraFollow>.Instance.Source = Singleton<RunManager>.Instance.Player.transform;
        Singleton<RunManager>.Instance.Player.EnablePlayerAction();
        yield return new WaitForSeconds(1);
        Singleton<EffectsManager>.Instance.SetRuneColor(ColorUtils.Pink);
        yield return Singleton<MusicPlayer>.Instance.Crossfade(Music, 0);

        Singleton<BossHealthUI>.Instance.Begin(Health, Singleton<LocalizationManager>.Instance.Get("boss_3_name"));

        // Kept so the death sequence can put back the zoom the player had before the fight.
        var cameraDistance = Singleton<CameraFollow>.Instance.DesiredCameraDistance;
        Singleton<CameraFollow>.Instance.DesiredCameraAngle = 25f;
        Singleton<CameraFollow>.Instance.DesiredCameraDistance = 50;
        Singleton<CameraFollow>.Instance.Smooth = 0.5f;
        Singleton<CameraFollow>.Instance.Offset = Vector3.up * 5;

        var moves = new List<Boss3Move> {
            new Boss3ShootMove(this, 1, 5.0f),
            new Boss3SpawnMove(this, 1, 20, new BaseEnemy[] { ShooterEnemy }),
            new Boss3MeleeMove(this, 1, 2),

            new Boss3SpawnMove(this, 0.65f, 10, new BaseEnemy[] { RailerEnemy, TriShooterEnemy }),
            new Boss3MeteorsMove(this, 0.65f, 10),

            new Boss3StealMove(this, 0.25f, 5),
        };
        // Each tick, random.Item picks among only the moves whose CanUse is true; when none
        // qualifies the boss just keeps moving and waits one physics step.
        var random = new XRandom();
        while (Health.IsAlive) {
            // Try and get closer
            var delta = TargetDelta;
            // Jumps only when farther than 12 units and a NavMesh point lies within 5 units of the
            // spot 10 units along world forward from the player.
            if (delta.magnitude > 12 && UnityEngine.AI.NavMesh.SamplePosition(Target.position + Vector3.forward * 10, out var hit, 5, UnityEngine.AI.NavMesh.AllAreas)) {
                yield return JumpTowards(hit.position, 10);
            }

            lookPosition = Target.position + Vector3.up;
            MoveTowards(Target.position + Vector3.forward * 10, Acceleration);
            // Body, head and head assembly turn at rates 2, 4 and 8 per second, so the parts
            // settle in layers; FlatY keeps the head assembly turning only about the vertical
            // axis.
            Body.transform.forward = Vector3.Slerp(Body.transform.forward, lookPosition - Body.position, Time.fixedDeltaTime * 2f);
            Head.transform.forward = Vector3.Slerp(Head.transform.forward, lookPosition - Head.position, Time.fixedDeltaTime * 4f);
            HeadAssembly.transform.forward = Vector3.Slerp(HeadAssembly.transform.forward, (lookPosition - HeadAssembly.position).FlatY(), Time.fixedDeltaTime * 8f);

            var move = random.Item(moves, m => m.CanUse());
            if (move != null) {
                yield return move.Use();
                yield return new WaitForSeconds(1);
            }
            yield return wffu;
        }

        // From here the boss cannot be damaged or hit, while the death sequence plays out.
        Health.AddInvulnerableToken(this);
        foreach (var hitBox in GetComponentsInChildren<HitBox>()) hitBox.enabled = false;

        Singleton<RunManager>.Instance.Player.DisablePlayerAction();
        Singleton<CameraFollow>.Instance.Source = transform;

        // Starts at 1.0 and is driven by the burst loop below; it is removed only after the
        // fade-out.
        var timeMod = new MultiplyFloatModifier { Value = 1.0f };
        Singleton<GameManager>.Instance.TimeScale.AddModifier(timeMod);
        animator.Rebind();

        Singleton<RunManager>.Instance.Player.MakeInvulnerable(999);
        FlashSprite.Max = 2.0f;

        // Removes every other enemy, one per frame, with a death effect at each; the boss itself
        // is skipped.
        foreach (var enemy in FindObjectsOfType<BaseEnemy>(false)) {
            if (enemy != null && enemy.gameObject != null && enemy != this) {
                Singleton<EffectsManager>.Instance.SpawnEnemyDeath(enemy.transform.position);
                Destroy(enemy.gameObject);
            }
            yield return null;
        }

        var difficultyName = Singleton<RunManager>.Instance.Difficulty.name.ToLower();
        Singleton<PlatformManager>.Instance.Platform.UnlockAchievement($"killed_boss_3_{difficultyName}");

        Singleton<UIManager>.Instance.HUD.SetFadedOut();

        AggroSound.Play(transform.position);
        for (var i = 0; i < 30; i++) {
            // Time scale steps down from 1.25 at i = 0 to about 0.28 at i = 29 (1.25 − 29/30),
            // slowing the bursts as the explosion builds.
            timeMod.Value = 1.25f - i / 30f;
            Singleton<GameManager>.Instance.TimeScale.UpdateValue();
            animator.Play("Spawn");
            var pos = transform.position + Random.insideUnitSphere * 5;
            Singleton<EffectsManager>.Instance.SpawnEnemyDeath(pos);
            ChargeSound.Play(pos);
            Singleton<CameraShake>.Instance.Shake(pos, 2.5f);
            FlashSprite.Flash();
            yield return new WaitForSeconds(0.125f);
        }
        Instantiate(NovaSphere, transform.position, NovaSphere.rotation).transform.localScale *= 10;

        DeathSoundEffect.Play(transform.position);
        
        yield return new WaitForSeconds(0.25f);
        gameObject.SetActive(false);

        Singleton<CameraFollow>.Instance.DesiredCameraDistance = cameraDistance;
        yield return Singleton<CameraFade>.Instance.FadeOut(0.75f);
        Singleton<GameManager>.Instance.TimeScale.RemoveModifier(timeMod);

        yield return Singleton<RunManager>.Instance.ShowSuccessScreen();
    }

    /// <summary>
    /// Aim point, one unit above the target, refreshed on each fight-loop tick and used by the
    /// body, head and head assembly.
    /// </summary>
    private Vector3 lookPosition = Vector3.zero;

    /// <summary>
    /// Marks a radius-5 area in pink for one second, then drops a meteor on it.
    /// </summary>
    public IEnumerator Meteor(Vector3 position) {
        var warningDuration = 1f;
        Singleton<EffectsManager>.Instance.TelegraphDamagePosition(position, 5, warningDuration, ColorUtils.Pink);
        yield return new WaitForSeconds(warningDuration);
        var meteor = Instantiate(MeteorPrefab, position, MeteorPrefab.transform.rotation);
        // A destroyed boss compares equal to null in Unity, so the meteor still lands but gets no
        // damage parent and no squash or flash.
        if (this == null) yield break;

        meteor.DamageParent = this;
        Squash.DoSquash();
        FlashSprite.Flash();
    }
}
