/*
 * Boomerang spell: throws up to Multishot boomerangs in a fan and ignores further casts until
 * fewer are out. Pressing the button again recalls them, and FixedUpdate pulls recalled ones home.
 * A boomerang is caught whenever it comes within two units of the player horizontally. Catching
 * resets the cooldown. currentBoomerangs is the shared list that Cast fills, and that Update,
 * FixedUpdate and OnUnequipped prune or iterate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class BoomerangSpell : SimpleSpell {
    public BoomerangProjectile ProjectilePrefab;
    public float ThrowForce = 30f;
    public float PullForce = 10f;
    public float RecallForce = 40f;
    public LevelStat<float> ComboDamage;
    public AnimationCurve RadiusCurve;
    public float MultishotCone = 40f;
    public SoundEffect ThrowSound;
    public SoundEffect RecallSound;
    public SoundEffect CatchSound;
    private List<BoomerangProjectile> currentBoomerangs = new List<BoomerangProjectile>();
    public override IEnumerator Cast(int chargeIndex) {
        if (currentBoomerangs.Count >= Stats.Multishot.Value) { yield break; }
        // Spreads the shots symmetrically: with Multishot 3 and a cone of 40, halfCount is 1 and
        // the angles are -13.3, 0 and 13.3 degrees.
        float halfCount = (Stats.Multishot.Value - 1) / 2f;
        for (int i = 0; i < Stats.Multishot.Value; i++) {
            float angle = (i - halfCount) / Stats.Multishot.Value * MultishotCone;
            Quaternion rotation = Quaternion.LookRotation(Player.Aim.ProjectileSource.forward) * Quaternion.AngleAxis(angle, Vector3.up);
            // Visual size comes from the curve at the Radius stat; the spawn point is raised by
            // half the size so larger boomerangs start clear of the ground.
            float size = RadiusCurve.Evaluate(Stats.Radius.Value);
            var b = Object.Instantiate(ProjectilePrefab, Player.Aim.ProjectileSource.position + Vector3.up * size * 0.5f, rotation);
            b.transform.localScale *= size;
            // Throw speed scales with the Range stat and is applied as an instant velocity change.
            float throwForce = ThrowForce * Stats.Range.Value;
            
            b.Initialize(this, chargeIndex);
            b.Rigidbody.AddForce(rotation * Vector3.forward * throwForce, ForceMode.VelocityChange);
            b.InitializeSourceSpell(this);
            b.Pierce = Stats.Pierce.Value;
            currentBoomerangs.Add(b);
            
            Singleton<EffectsManager>.Instance.MuzzleFlash(b.GetComponent<CustomVFXBindable>());
        }
        ThrowSound.Play(Player.Aim.ProjectileSource.position);
        Player.PlayerAnimator.Swipe(1);
    }
    public void CatchBoomerang(BoomerangProjectile boomerang) {
        boomerang.Catch();
        CatchSound.Play(boomerang.transform.position);
        Singleton<EffectsManager>.Instance.RemoveProjectile(boomerang.CustomVFXBindable);
        ResetCooldown();
    }
    private void FixedUpdate() {
        // Drops destroyed or deactivated boomerangs before pulling, so caught ones are not
        // processed again.
        currentBoomerangs.RemoveAll(b => b == null || !b.gameObject.activeSelf);
        foreach (var boomerang in currentBoomerangs) {
            Vector3 delta = Player.transform.position - boomerang.transform.position;
            // Boomerangs younger than 0.25 seconds are skipped, so they are not caught right at
            // launch.
            if (boomerang.Age < 0.25f) { continue; }
            if (Vector3Utils.FlatY(delta).magnitude < 2f) {
                CatchBoomerang(boomerang);
            } else if (boomerang.Recalled) {
                float pullForce = PullForce;
                // The pull doubles within 10 units, tightening the final approach.
                if (delta.magnitude < 10f) { pullForce *= 2; }
                boomerang.Rigidbody.AddForce(delta.normalized * pullForce, ForceMode.Acceleration);
            }
        }
    }
    public override void OnUnequipped(ComposedSpell composedSpell) {
        base.OnUnequipped(composedSpell);
        foreach (var boomerang in currentBoomerangs) {
            boomerang.CustomVFXBindable.Enabled = false;
            Singleton<EffectsManager>.Instance.RemoveProjectile(boomerang.CustomVFXBindable);
            Destroy(boomerang.gameObject);
        }
    }
    /// <summary>
    /// A press while boomerangs are out recalls those older than 0.35 seconds that are not recalled
    /// yet. Their velocity is replaced with RecallForce toward the player, instead of adding to it.
    /// </summary>
    public override void Update() {
        base.Update();
        if (!ComposedSpell.IsEquipped) { return; }
        currentBoomerangs.RemoveAll(b => b == null);
        if (ButtonWasPressedRecently) {
            bool recalled = false;
            foreach (var b in currentBoomerangs) {
                if (b.Recalled) { continue; }
                if (b.Age < 0.35f) { continue; }
                b.RecallTime = Time.time;
                Vector3 to = Player.transform.position - b.transform.position;
                b.Rigidbody.velocity = RecallForce * to.normalized;
                b.transform.forward = to.normalized;
                b.Recall();
                RecallSound.Play(b.transform.position);
                recalled = true;
            }
            if (recalled) {
                Player.PlayerAnimator.Swipe(1);
                // Clears buttonHasBeenReleased after a recall so the same press is treated as
                // still held.
                buttonHasBeenReleased = false;
            }
        }
    }
}
