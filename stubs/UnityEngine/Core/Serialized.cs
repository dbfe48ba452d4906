// Stands in for Unity's scene deserialization: fills null serialized fields as a scene would (PLAN.md) and copies fields on Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialized
    {
        static readonly HashSet<Type> Path = new HashSet<Type>();

        static bool Own(Type t) => t.Assembly == typeof(Object).Assembly;

        // Unity's rule: public or [SerializeField] instance fields, not [NonSerialized], not readonly.
        internal static IEnumerable<FieldInfo> Fields(Type type, bool all = false)
        {
            for (var t = type; t != null && t != typeof(object) && (all ? t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) : !Own(t)); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (all && Own(t) || !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        yield return f;
        }

        internal static void Fill(object target, Transform owner)
        {
            var type = target.GetType();
            if (Own(type) || !Path.Add(type)) return;
            try
            {
                foreach (var f in Fields(type))
                {
                    if (f.GetValue(target) != null) continue;
                    var v = Make(f.FieldType, f.Name, owner, Path.Count > 3);
                    if (v != null) f.SetValue(target, v);
                }
            }
            finally { Path.Remove(type); }
        }

        // Past the depth limit (deep) only plain values and live singletons are given, nothing new is made.
        static object Make(Type ft, string name, Transform owner, bool deep)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            // Unlike Unity, which leaves unassigned object references null, such fields get a live
            // singleton, a new ScriptableObject or a new child object.
            for (var b = ft; owner != null && b != null; b = b.BaseType)
                if (b.IsGenericType && b.Name == "Singleton`1" && Object.FindObjectOfType(ft, true) is Object live) return live;
            if (deep || ft.IsAbstract || ft.IsInterface || Path.Contains(ft)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(ft)) return ScriptableObject.CreateInstance(ft);
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (owner == null || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
                var go = new GameObject(name);
                go.transform.SetParent(owner, false);
                return ft == typeof(GameObject) ? go : (object)go.GetComponent(ft) ?? go.AddComponent(ft);
            }
            if (!ft.IsClass || !ft.IsSerializable || ft.GetConstructor(Type.EmptyTypes) == null || typeof(Delegate).IsAssignableFrom(ft)) return null;
            var o = Activator.CreateInstance(ft);
            Fill(o, owner);
            return o;
        }

        // Instantiate: serialized fields (and all fields of the stand-ins' own components) are copied,
        // arrays, lists and [Serializable] classes as copies, references inside the cloned tree mapped to their clones.
        internal static void Copy(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType(), true))
                f.SetValue(dst, Value(f.GetValue(src), map, depth));
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Value(e, map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsValueType || !t.IsSerializable || depth > 7 || t.GetConstructor(Type.EmptyTypes) == null || v is Delegate) return v;
            var n = Activator.CreateInstance(t);
            Copy(v, n, map, depth + 1);
            return n;
        }
    }
}
