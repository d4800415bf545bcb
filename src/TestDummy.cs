/*
 * A target dummy that never loses health: every damaging change is undone at once, with a flash
 * and a squash as feedback, and after 2 s without damage health is reset to full again.
 */
using UnityEngine;

public class TestDummy : Entity
{
    private Squash squash;
    private FlashSprite flashSprite;

    public override void OnEnable()
    {
        // Runs first because the base class fetches the Health that the subscription below relies
        // on.
        base.OnEnable();
        squash = GetComponent<Squash>();
        flashSprite = GetComponent<FlashSprite>();
        Health.Modified += OnHealthModified;
    }

    private void OnDisable()
    {
        Health.Modified -= OnHealthModified;
    }

    public override void Update()
    {
        base.Update();
        if (TimeUtils.Since(lastDamage) > 2f)
        {
            if (Health.Amount <= Health.Max)
            Health.Amount = Health.Max;
        }
    }

    private void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        if (damageInfo.Delta > 0f) return;
        health.Amount = health.Max;
        lastDamage = Time.time;
        flashSprite.Flash();
        squash.DoSquash(1f);
    }
}
