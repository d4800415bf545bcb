using UnityEngine;

// Clamps damage that would kill an object whose health is above the threshold, leaving it just below the threshold.
public class OneShotProtection : MonoBehaviour
{
    public float Threshold = 5;
    private Health health;
    
    
    void OnEnable()
    {
        health = GetComponent<Health>();
        // Requires a Health on the same object; without one this throws.
        health.BeforeModified += OnBeforeHealthModified;
    }

    void OnDisable()
    {
        health.BeforeModified -= OnBeforeHealthModified;
    }

    
    /// <summary>
    /// A handler can only change Delta if DamageInfo is a reference type, because Health.Modify
    /// uses the same object after invoking listeners.
    /// </summary>
    void OnBeforeHealthModified(Health health, DamageInfo damageInfo)
    {
        if (damageInfo.Delta > 0)
        {
            return;
        }

        // If health would drop to zero or below, clamp damage
        if (health.Amount + damageInfo.Delta <= 0 && health.Amount > Threshold)
        {
            // Go down to one below the threshold
            damageInfo.Delta = -(health.Amount - (Threshold - 1));            
        }
    }
}
