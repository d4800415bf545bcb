/*
 * Accumulates run score: once Start subscribes to the player's events, each currency gain and each
 * kill the player makes adds a rounded, multiplied amount. Nothing is added while the player is
 * dead.
 */
using System;
using UnityEngine;

[Serializable]
public class Score : ModifiableInt
{
    public float ScorePerHealth = 1f;
    public float ScorePerCurrency = 100f;
    public float Multiplier = 1f;

    public void Start()
    {
        RunManager.Instance.Player.DidDamage += OnPlayerDidDamage;
        RunManager.Instance.Player.Currency.Modifiable.ModifiedNotBounded += OnPlayerCurrencyModified;
    }

    private void OnPlayerCurrencyModified(ModifiableInt modifiable, int delta)
    {
        if (!RunManager.Instance.Player.Health.IsAlive) return;

        if (delta > 0)
        {
            // For example, a delta of 3 with ScorePerCurrency 100 and Multiplier 1.5 adds 450;
            // losses are ignored.
            Modify(Mathf.RoundToInt(ScorePerCurrency * delta * Multiplier));
        }
    }

    private void OnPlayerDidDamage(DamageInfo di)
    {
        if (!RunManager.Instance.Player.Health.IsAlive) return;

        if (di.Delta < 0f && !di.HitBox.Health.IsAlive)
        {
            // A kill adds score scaled by the victim's max health; for example, Max 40 at the
            // defaults adds 40.
            Modify(Mathf.RoundToInt(ScorePerHealth * di.HitBox.Health.Max * Multiplier));
        }
    }
}
