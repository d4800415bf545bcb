/*
 * Describes one hit. Delta is negative for damage, and ChargeIndex stays -1 unless a source sets
 * it.
 */
using UnityEngine;

public class DamageInfo {
    public DamageType Type;
    public float Delta;
    public IDamageSource Source;
    public HitBox HitBox;
    public Vector3 Position;
    public bool ShouldStun = true;
    public int ChargeIndex = -1;
}
