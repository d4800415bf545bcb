using UnityEngine;

/// <summary>
/// Lets ObjectPoolManager despawn every pool without knowing its item type.
/// </summary>
public abstract class ObjectPoolBase : MonoBehaviour
{
    public abstract void DespawnAll();
}
