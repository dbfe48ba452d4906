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
            return _instance;
        }
    }

    /// <summary>
    /// The first instance to wake claims the static slot; a later one destroys only this component,
    /// leaving its GameObject in place.
    /// </summary>
    public virtual void Awake()
    {
        if (_instance == null)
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
        _instance = null;
    }
}
