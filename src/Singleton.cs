using UnityEngine;

namespace Singletons
{
}

/// <summary>
/// Found lazily on first access and cached; the instance does not register itself.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }
}
