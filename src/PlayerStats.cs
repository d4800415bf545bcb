/*
 * Groups the player's tunable stats as StackStat fields set on the component, and exposes each
 * one's current Value through a read-only property named without the Stat suffix. Callers read
 * plain numbers, while the stat objects stay reachable for modifiers.
 */
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public StackStat<float> MaxHealthStat, InterestRateStat, CoinPullRadiusStat;
    public StackStat<int> MaxCurrencyStat;
    public StackStat<float> MovementSpeedStat, MovementSpeedWhileCastingStat, DamageInvulnerabilityDurationStat;
    public StackStat<int> MaxBlessingsStat;
    public StackStat<float> HealthBackPerNodeStat;
    public StackStat<int> RerollCostStat;
    public StackStat<float> DamageReductionStat;

    /// <summary>
    /// Each property reads Value on every access, so it reflects any change made to the stat since
    /// the last read.
    /// </summary>
    public float MaxHealth => MaxHealthStat.Value;
    public float InterestRate => InterestRateStat.Value;
    public float CoinPullRadius => CoinPullRadiusStat.Value;
    public int MaxCurrency => MaxCurrencyStat.Value;
    public float MovementSpeed => MovementSpeedStat.Value;
    public float MovementSpeedWhileCasting => MovementSpeedWhileCastingStat.Value;
    public float DamageInvulnerabilityDuration => DamageInvulnerabilityDurationStat.Value;
    public int MaxBlessings => MaxBlessingsStat.Value;
    public float HealthBackPerNode => HealthBackPerNodeStat.Value;
    public int RerollCost => RerollCostStat.Value;
    public float DamageReduction => DamageReductionStat.Value;
}
