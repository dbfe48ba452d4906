using System;

/// <summary>
/// Static singleton instance inherited from each object.
/// C# singleton template for Unity.
/// </summary>
public class Singleton<T> : UnityEngine.MonoBehaviour where T : UnityEngine.Object
{
    public static T I
    {
        get
        {
            return Instance;
        }
    }
    
    public static T Instance
    {
        get
        {
            // A subclass that declares its own Awake hides the one below, and Unity then never
            // calls it; the slot is filled here instead from the live object in the scene.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The live instance, or a new object holding one when none exists.
    /// </summary>
    public static T AutoInstance
    {
        get
        {
            if (Instance == null)
            {
                _instance = new UnityEngine.GameObject(typeof(T).Name).AddComponent(typeof(T)) as T;
            }
            return _instance;
        }
    }

    /// <summary>
    /// True when an instance is alive. With find false only the registered one counts, which keeps
    /// the check cheap and lets an object ask from its own Awake whether another came first.
    /// </summary>
    public static bool CheckInstance(bool find = true)
    {
        return (find ? Instance : _instance) != null;
    }

    public static bool CheckInstanceStatic(bool find = true)
    {
        return CheckInstance(find);
    }

    public static bool NoInstance()
    {
        return !CheckInstance();
    }

    public static void SetInstance(T instance)
    {
        _instance = instance;
    }

    /// <summary>
    /// The first instance to wake claims the static slot; a later one destroys only this component,
    /// leaving its GameObject in place.
    /// </summary>
    public virtual void Awake()
    {
        // I may have found this very object before it woke.
        if (_instance == null || _instance == this as T)
        {
            _instance = this as T;
        }
        else
        {
            UnityEngine.Object.Destroy(this);
        }
    }

    public virtual void Start()
    {

    }

    private static T _instance;

    public virtual void OnDestroy()
    {
        if (ReferenceEquals(_instance, this))
            _instance = null;
    }
}
