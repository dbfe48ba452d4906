// Stands in for Unity's UnityEngine.ScriptableObject.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, ScriptableObject.CreateInstance here runs Awake and OnEnable on the new
    /// instance straight away.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Serialized.Fill(so, null);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }
}
