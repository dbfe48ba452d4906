// Stands in for a person at the screen (not a Unity API): the typed commands call, set, print, dump, key, wait and quit of PLAN.md.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UnityEngine
{
    internal static class Commands
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly string[] Shown = { "text", "isOn", "value" };

        // Returns the seconds to wait before the next command; below zero when the command should have its own frame.
        internal static float Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] == '#') return 0f;
            Console.WriteLine("> " + line);
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (cmd)
                {
                    case "quit": Application.Quit(); return -1f;
                    case "wait": return float.Parse(rest, CultureInfo.InvariantCulture);
                    case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); return -1f;
                    case "call": Call(Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray()); return -1f;
                    case "set":
                        sp = rest.IndexOf(' ');
                        var (o, m) = Resolve(sp < 0 ? rest : rest.Substring(0, sp));
                        var v = sp < 0 ? "" : rest.Substring(sp + 1);
                        if (m is PropertyInfo p) p.SetValue(o, To(v, p.PropertyType));
                        else ((FieldInfo)m).SetValue(o, To(v, ((FieldInfo)m).FieldType));
                        return -1f;
                    case "print": Console.WriteLine(rest + " = " + Show(Value(Resolve(rest)))); break;
                    case "dump":
                        var root = rest.Length == 0 ? null : Value(Resolve(rest));
                        foreach (var g in root == null ? World.Roots() : new[] { root as GameObject ?? ((Component)root).gameObject }) Dump(g, "");
                        break;
                    default: Console.WriteLine("! unknown command " + cmd); break;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
            return 0f;
        }

        static void Call(string[] w)
        {
            var target = Value(Resolve(w[0]));
            var args = w.Skip(2).ToArray();
            var holders = target is GameObject go ? new object[] { go }.Concat(go.components) : new[] { target };
            foreach (var h in holders)
            {
                var t = h as Type ?? h.GetType();
                // Of overloads with as many parameters, the first whose parameters the words convert to, plain values before objects.
                foreach (var m in Members(t, w[1]).OfType<MethodInfo>().Where(x => x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
                    .OrderBy(x => x.GetParameters().Count(p => !typeof(IConvertible).IsAssignableFrom(p.ParameterType))))
                {
                    object[] values;
                    try { values = m.GetParameters().Select((p, i) => i < args.Length ? To(args[i], p.ParameterType) : p.DefaultValue).ToArray(); }
                    catch (Exception) { continue; }
                    object r;
                    // As Unity's event system does, what the handler throws is logged.
                    try { r = m.Invoke(h is Type ? null : h, values); }
                    catch (TargetInvocationException x) { Debug.LogException(x.InnerException); return; }
                    if (r is IEnumerator e && h is MonoBehaviour mb) mb.StartCoroutine(e);
                    else if (m.ReturnType != typeof(void)) Console.WriteLine("= " + Show(r));
                    return;
                }
                if (Members(t, w[1]).FirstOrDefault(x => x is FieldInfo || x is PropertyInfo) is MemberInfo ev && Value((h, ev)) is Events.UnityEventBase ue)
                {
                    var inv = ue.GetType().GetMethod("Invoke");
                    inv.Invoke(ue, inv.GetParameters().Select((p, i) => To(args[i], p.ParameterType)).ToArray());
                    return;
                }
            }
            throw new MissingMethodException(w[0], w[1]);
        }

        // "<target>.<member>.<member>": a target is a class name (its first live instance, else its static members) or an object path.
        static (object owner, MemberInfo member) Resolve(string path)
        {
            var parts = path.Split('.');
            (object, MemberInfo) r = (Target(parts[0]), null);
            foreach (var name in parts.Skip(1)) r = Member(Value(r), name);
            return r;
        }

        static object Target(string name)
        {
            // Unlike Object.FindObjectOfType, which skips inactive objects by default, a component
            // on an inactive object is still returned when no active one matches; only the exact
            // class name matches, not a base class.
            var comp = World.objects.SelectMany(g => g.components).Where(c => c.GetType().Name == name)
                .OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
            if (comp != null) return comp;
            var segs = name.Split(new[] { '/' }, 2);
            foreach (var g in World.objects.Where(g => g.name == segs[0]).OrderBy(g => g.activeInHierarchy ? 0 : 1))
                if (segs.Length == 1) return g;
                else if (g.transform.Find(segs[1]) is Transform t) return t.gameObject;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } }).FirstOrDefault(t => t.Name == name)
                ?? throw new ArgumentException("no target " + name);
        }

        static (object, MemberInfo) Member(object o, string name)
        {
            if (o is GameObject go)
            {
                var c = go.components.FirstOrDefault(x => x.GetType().Name == name);
                if (c != null) return (c, null);
                foreach (var h in new object[] { go }.Concat(go.components))
                    if (Members(h.GetType(), name).FirstOrDefault(m => !(m is MethodInfo)) is MemberInfo hm) return (h, hm);
            }
            var t = o as Type ?? o.GetType();
            return (o is Type ? null : o, Members(t, name).FirstOrDefault(m => !(m is MethodInfo)) ?? throw new MissingMemberException(t.Name, name));
        }

        static MemberInfo[] Members(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var ms = t.GetMember(name, Any);
                if (ms.Length > 0) return ms;
            }
            return new MemberInfo[0];
        }

        static object Value((object owner, MemberInfo m) r) => r.m switch
        {
            FieldInfo f => f.GetValue(r.owner),
            PropertyInfo p => p.GetValue(r.owner),
            _ => r.owner
        };

        static object To(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (typeof(Object).IsAssignableFrom(t)) return Target(s) is GameObject g && typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : Target(s);
            if (typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            return JsonConvert.DeserializeObject(s, t);
        }

        static string Show(object v) => v switch
        {
            null => "null",
            string s => s,
            Object o => o.name,
            IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };

        static void Dump(GameObject go, string indent)
        {
            if (!go.activeInHierarchy) return;
            var values = go.components.SelectMany(c => c.GetType().GetProperties()
                .Where(p => Shown.Contains(p.Name) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Select(p => $" {p.Name}={(p.PropertyType == typeof(string) ? "\"" + p.GetValue(c) + "\"" : Show(p.GetValue(c)))}"));
            Console.WriteLine(indent + go.name + string.Concat(values));
            foreach (Transform t in go.transform) Dump(t.gameObject, indent + "  ");
        }
    }
}
