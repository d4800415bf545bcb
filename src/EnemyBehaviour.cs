/*
 * Links each behaviour to its Enemy, which is credited with its damage.
 */
using UnityEngine;

public class EnemyBehaviour : DamageSource
{
    public Enemy Enemy { get; private set; }

    void OnEnable()
    {
        Enemy = GetComponent<Enemy>();
        DamageParent = Enemy;
    }
}
