/*
 * Totals damage taken over fixed intervals, shows it as a floating damage-per-second number, then
 * refills health.
 */
using UnityEngine;

public class DPSVisualizer : MonoBehaviour
{
    public float Interval;

    private Health health;
    private float timer;

    private float damageDone;

    private void OnEnable()
    {
        health = GetComponent<Health>();
        health.Modified += OnHealthModified;
    }
    private void OnDisable()
    {
        health.Modified -= OnHealthModified;
    }
    private void LateUpdate()
    {
        // The timer only runs once some damage is recorded, so the first interval starts with the
        // first hit.
        if (damageDone <= 0f)
        {
            return;
        }

        timer += Time.deltaTime;
        if (timer > Interval)
        {
            timer -= Interval;

            // For example, 50 damage over an Interval of 2 shows 25.
            var dps = damageDone / Interval;

            Singleton<FloatingTextManager>.Instance.ShowText(transform.position + Vector3.up * 1f, dps.ToString());
            damageDone = 0;

            health.Amount = health.Max;
        }
    }

    private void OnHealthModified(Health health, DamageInfo damageInfo)
    {
        // Delta is subtracted, so a delta of -10 adds 10 to the total.
        damageDone -= damageInfo.Delta;
    }
}
