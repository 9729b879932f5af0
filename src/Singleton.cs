using UnityEngine;

/// <summary>
/// Be aware this will not prevent a non singleton constructor
///   such as `T myT = new T();`
/// To prevent that, add `protected T () {}` to your singleton class.
/// 
/// As a note, this is made as MonoBehaviour because we need Coroutines.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    private static object _lock = new object();

    /// <summary>
    /// Flag for not creating another instance when application is quitting.
    /// </summary>
    private static bool applicationIsQuitting = false;

    /// <summary>
    /// Looks for the cached instance first, then one in the scene, and otherwise creates a
    /// GameObject named after the type. After the registered instance is destroyed it always
    /// returns null, so calls made during shutdown don't spawn a new object.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                SELVILINDebug.LogWarning("[Singleton] Instance '" + typeof(T) +
                    "' already destroyed on application quit." +
                    " Won't create again - returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // With duplicates it returns the first one found and creates nothing.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        SELVILINDebug.LogError("[Singleton] Multiple instance of '" + typeof(T) +
                            "' - there should be single instance!");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();

                        _instance = singleton.AddComponent<T>();
                        singleton.name = typeof(T).ToString();

                    }
                    else
                    {
                        SELVILINDebug.Log("[Singleton] An instance of '" + typeof(T) +
                            "' already created.");
                    }
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// The first enabled instance is registered and kept across scene loads. Any later copy
    /// destroys its whole GameObject, along with every other component on it.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this as T;

            DontDestroyOnLoad(gameObject);

            SELVILINDebug.Log("[Singleton] An instance of '" + typeof(T) + "' is created with DontDestroyOnLoad.");
        }
    }

    /// <summary>
    /// The flag is static and is never cleared, so the rest of the run keeps getting null.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            applicationIsQuitting = true;
        }
    }
}
