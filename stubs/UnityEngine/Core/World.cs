// Stands in for Unity's native side of the object world: live objects, messages sent by name, activation, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static GameObject Creating;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Component> deferredFill;
        static List<MonoBehaviour> waking;
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();

        internal static IEnumerable<GameObject> Roots() => objects.Where(g => g.transform.parent == null).ToArray();

        internal static Component Add(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            // Only the first type of each RequireComponent is added here; Unity's attribute can
            // name up to three types, and Unity adds all of them.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && go.GetComponent(r.m_Type0) == null) Add(go, r.m_Type0);
            Component c;
            var outer = Creating;
            Creating = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t ? t.InnerException : e);
                return null;
            }
            finally { Creating = outer; }
            go.components.Add(c);
            if (!(c is MonoBehaviour mb)) return c;
            behaviours.Add(mb);
            Build(() =>
            {
                waking.Add(mb);
                if (deferredFill != null) deferredFill.Add(c);
                else Serialized.Fill(c, go.transform);
            });
            return c;
        }

        // Unity wakes a scene, a cloned tree or a component with its filled fields once all of it exists:
        // Awake and OnEnable of each active behaviour in creation order.
        internal static void Build(Action create)
        {
            if (waking != null) { create(); return; }
            var created = waking = new List<MonoBehaviour>();
            try { create(); }
            finally { waking = null; }
            foreach (var mb in created)
                if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Messages.Call(mb, "OnEnable");
        }

        static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            yield return go;
            foreach (var t in go.transform.children.ToArray())
                if (!activeOnly || t.gameObject.activeSelf)
                    foreach (var g in Subtree(t.gameObject, activeOnly)) yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var g in Subtree(go, true).ToArray())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active && g.activeInHierarchy) Activate(mb);
                    else if (!active && mb.awoken && !mb.destroyed)
                    {
                        Coroutines.Stop(mb, c => true);
                        if (mb.enabled) Messages.Call(mb, "OnDisable");
                    }
                }
        }

        internal static void EnableChanged(MonoBehaviour mb, bool on) => Messages.Call(mb, on ? "OnEnable" : "OnDisable");

        internal static void Broadcast(string message, object arg = null)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, message, arg);
        }

        internal static void Update(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        internal static void StartPending()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Messages.Call(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
        }

        /// <summary>
        /// Only GameObjects and their components are searched, so a loaded ScriptableObject, which
        /// Unity's FindObjectsOfType also returns, is never yielded.
        /// </summary>
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive) =>
            Subtree(go, !includeInactive).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type));

        internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (Object.Alive(obj)) doomed.Add((obj, Time.time + t));
        }

        internal static void FlushDestroyed()
        {
            var due = doomed.Where(d => d.at <= Time.time).ToArray();
            doomed.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActiveChanged(go, false);
                var all = Subtree(go, false).ToArray();
                foreach (var g in all)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) Gone(mb);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is MonoBehaviour mb)
            {
                if (mb.isActiveAndEnabled && mb.awoken) Messages.Call(mb, "OnDisable");
                Gone(mb);
                mb.gameObject.components.Remove(mb);
                mb.destroyed = true;
            }
            else if (obj is Component c)
            {
                // A component that another component on the object requires through
                // RequireComponent is removed anyway here, where Unity refuses and logs an error.
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Messages.Call(obj, "OnDisable");
                    Messages.Call(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        static void Gone(MonoBehaviour mb)
        {
            Coroutines.Stop(mb, c => true);
            Invokes.Cancel(mb, null);
            if (mb.awoken) Messages.Call(mb, "OnDestroy");
            behaviours.Remove(mb);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                var src = original is Component oc ? oc.gameObject : (GameObject)original;
                var map = new Dictionary<Object, Object>();
                var root = CloneTree(src, map);
                root.name = src.name + "(Clone)";
                root.transform.SetParent(parent, false);
                foreach (var pair in map)
                    if (pair.Key is Component sc && !(sc is Transform)) Serialized.Copy(sc, pair.Value, map);
                root._active = src.activeSelf;
                if (root.activeInHierarchy) ActiveChanged(root, true);
                return map[original];
            }
            var copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { _active = false, tag = src.tag, layer = src.layer };
            map[src] = go;
            var st = src.transform;
            var t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (var f in typeof(RectTransform).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) f.SetValue(t, f.GetValue(st));
            deferredFill = new List<Component>();
            foreach (var c in src.components.Skip(1))
            {
                var cc = go.components.FirstOrDefault(x => x.GetType() == c.GetType() && !map.ContainsValue(x)) ?? Add(go, c.GetType());
                if (cc is Behaviour b) b.enabled = ((Behaviour)c).enabled;
                map[c] = cc;
            }
            deferredFill = null;
            foreach (var child in st.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.SetParent(t, false);
                cg._active = child.gameObject.activeSelf;
            }
            return go;
        }
    }
}
