using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive instances of Prefab under this object and hands them out on Spawn. When none
/// are left, Spawn creates a new one.
/// </summary>
public class ObjectPool<T> : ObjectPoolBase where T : MonoBehaviour, IPoolObject<T>
{
    public T Prefab;
    public int InitialCount = 10;

    public List<T> Inactive { get; } = new List<T>();

    private readonly List<T> spawned = new List<T>();

    private void Awake()
    {
        InstantiatePrefabs();
    }

    protected virtual void InstantiatePrefabs()
    {
        for (int i = 0; i < InitialCount; i++)
        {
            Inactive.Add(CreateInstance());
        }
    }

    /// <summary>
    /// Initialize runs while the new instance is still active, before it is switched off.
    /// </summary>
    private T CreateInstance()
    {
        T obj = Instantiate(Prefab, transform);
        obj.Pool = this;
        obj.Initialize();
        obj.gameObject.SetActive(false);
        return obj;
    }

    public T Spawn(Vector3 position, Transform parent, bool active = true)
    {
        return Spawn(position, Prefab.transform.rotation, parent, active);
    }

    /// <summary>
    /// The item's Spawn runs before it is activated, so its OnEnable already sees it as spawned.
    /// </summary>
    public T Spawn(Vector3 position, Quaternion rotation, Transform parent = null, bool active = true)
    {
        T obj;
        if (Inactive.Count > 0)
        {
            obj = Inactive[Inactive.Count - 1];
            Inactive.RemoveAt(Inactive.Count - 1);
        }
        else
        {
            obj = CreateInstance();
        }

        obj.transform.SetParent(parent);
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        spawned.Add(obj);
        obj.Spawn();
        obj.gameObject.SetActive(active);
        return obj;
    }

    /// <summary>
    /// Ignored for an item that is not currently spawned.
    /// </summary>
    public void Despawn(T obj)
    {
        if (!spawned.Remove(obj))
            return;
        obj.Despawn();
        obj.gameObject.SetActive(false);
        obj.transform.SetParent(transform);
        Inactive.Add(obj);
    }

    public override void DespawnAll()
    {
        foreach (T obj in spawned.ToArray())
        {
            Despawn(obj);
        }
    }
}
