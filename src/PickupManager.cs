/*
 * Drops loot where something died. First a heart may spawn, gated by HealthChance and by
 * HeartCooldown since the last heart. Then a coin count derived from the victim's hp spawns, with
 * at most one big coin per drop. Each pickup comes from its pool and gets an impulse: a random
 * point in the unit circle scaled by ExplodeForce, plus an upward push of 25–50% of ExplodeForce.
 * One drop sound plays: the big-coin sound if a big coin spawned, otherwise the normal sound if
 * any coin did.
 */
using UnityEngine;

public class PickupManager : Singleton<PickupManager>
{
    public PickupObjectPool SmallCurrencyPool;
    public PickupObjectPool BigCurrencyPool;
    public PickupObjectPool HealthPickupPool;
    public float ExplodeForce = 50f;
    public float Divisor = 20f;
    [Range(0f, 1f)]
    public float BigCurrencyChance = 0.05f;

    public StackStat<float> HeartCooldown;
    public StackStat<float> HealthChance;

    private float lastHeart;

    public SoundEffect HealthDropSoundEffect;
    public SoundEffect CurrencyDropSoundEffect;
    public SoundEffect CurrencyDropBigSoundEffect;

    public void SpawnCurrency(int hp, Vector3 position)
    {
        if (UnityEngine.Random.value < HealthChance.Value && TimeUtils.Since(lastHeart) > HeartCooldown.Value)
        {
            HealthDropSoundEffect.Play(position, 1f, 1f);
            var heart = HealthPickupPool.Spawn(position, Quaternion.identity, null, true);
            heart.Rigidbody.AddForce(Vector2Utils.AsVector3(UnityEngine.Random.insideUnitCircle) * ExplodeForce + Vector3.up * UnityEngine.Random.Range(0.25f * ExplodeForce, 0.5f * ExplodeForce), ForceMode.Impulse);
            // Random torque of 0–10 on each axis.
            heart.Rigidbody.AddTorque(new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value) * 10f);
            lastHeart = Time.time;
        }
        // Division is in float. For example, hp 100 with multiplier 2 and Divisor 20 gives 2.5,
        // rounded up to 3 coins; hp 0 gives no coins and no sound.
        int coinCount = Mathf.CeilToInt(hp / Singleton<RunManager>.Instance.Difficulty.EnemyHealthMultiplier / this.Divisor);
        int spawnedBig = 0;
        for (int j = 0; j < coinCount; j++)
        {
            // Each coin rolls the big chance until one succeeds; after that, all remaining coins
            // are small.
            bool big = UnityEngine.Random.value < BigCurrencyChance && spawnedBig == 0;
            PickupObjectPool pickupObjectPool = big ? BigCurrencyPool : SmallCurrencyPool;
            if (big)
                spawnedBig++;
            pickupObjectPool.Spawn(position + Vector3.up, Quaternion.identity, null, true).GetComponent<Rigidbody>().AddForce(Vector2Utils.AsVector3(UnityEngine.Random.insideUnitCircle) * ExplodeForce + Vector3.up * UnityEngine.Random.Range(0.25f * ExplodeForce, 0.5f * ExplodeForce), ForceMode.Impulse);
        }
        if (spawnedBig > 0)
            CurrencyDropBigSoundEffect.Play(position, 1f, 1f);
        else if (coinCount > 0)
            CurrencyDropSoundEffect.Play(position, 1f, 1f);
    }
}
