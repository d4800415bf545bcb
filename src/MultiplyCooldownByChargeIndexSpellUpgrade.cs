/*
 * Scales the spell's Cooldown and FireRate by a factor tied to how long the button has been held
 * since the cast started. Each cast start resets progress to zero and records the press time.
 * While the button is held, LateUpdate recomputes progress and has both stats recompute.
 */
using UnityEngine;
public class MultiplyCooldownByChargeIndexSpellUpgrade : SpellUpgrade, IStatModifier<float>
{
    public float MinMultiplier = .5f;
    public float MaxMultiplier = 1;
    private float progress;
    private bool wasPressed;
    private float lastPressStart = -1;

    public override int Level { get; set; }
    public override int MaxLevel => 1;

    public float Multiplier => Mathf.Lerp(MinMultiplier, MaxMultiplier, progress);

    public float ModifyStat(float stat)
    {
        return stat * Multiplier;
    }

    public override void Apply()
    {
        base.Apply();
        Stats.Cooldown.AddModifier(this);
        Stats.FireRate.AddModifier(this);
        Spell.StartedCast += (spell) =>
        {
            progress = 0;
            lastPressStart = Time.time;
        };
    }

    private void LateUpdate()
    {
        if (Level == 0)
        {
            return;
        }
        if (Spell.ButtonPressed)
        {
            // Progress falls from 1 to 0 over two seconds of holding. At 1 second it is 0.5, so
            // the defaults give a multiplier of 0.75; from 2 seconds on it stays at MinMultiplier.
            progress = 1 - Mathf.Clamp01(TimeUtils.Since(lastPressStart) / (2));
            Stats.Cooldown.UpdateValue();
            Stats.FireRate.UpdateValue();
        }
        wasPressed = Spell.ButtonPressed;
    }

    public override string GetLevelUpDescription()
    {
        return "";
    }
}
