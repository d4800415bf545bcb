/*
 * Difficulty preset asset. Activate applies its player health and score multiplier to the current
 * run, and other code reads its budget and experience multipliers.
 */
using UnityEngine;

[CreateAssetMenu]
public class DifficultySetting : ScriptableObject
{
    public float PlayerHealth = 60;
    public float BudgetMultiplier = 1;
    public float EnemyHealthMultiplier = 1;
    public float ScoreMultiplier = 1;

    public float ExperienceThresholdMultiplier = 1;

    /// <summary>
    /// A preset named "Very Hard" gives "difficulty_very_hard".
    /// </summary>
    public string LocalizationKey => $"difficulty_{name.Replace(" ", "_").ToLower()}";

    public void Activate()
    {
        // The max health stat is updated before Health.Max and Amount are set, so the player
        // starts at a full PlayerHealth.
        Singleton<RunManager>.Instance.Player.Stats.MaxHealthStat.BaseValue = PlayerHealth;
        Singleton<RunManager>.Instance.Player.Stats.MaxHealthStat.UpdateValue();
        Singleton<RunManager>.Instance.Player.Health.Max = PlayerHealth;
        Singleton<RunManager>.Instance.Player.Health.Amount = PlayerHealth;

        Singleton<RunManager>.Instance.Score.Multiplier = ScoreMultiplier;
    }
}
