// Stands in for Unity's coroutine scheduler and Invoke timers (UnityEngine.Coroutine and MonoBehaviour.Invoke*).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, EndOfFrame }

        static readonly List<Coroutine> All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c.stack.Push(routine);
            All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour mb, Func<Coroutine, bool> match)
        {
            foreach (var c in All.ToArray())
                if (c.owner == (object)mb && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            All.Remove(c);
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, Phase phase) => c.wait switch
        {
            WaitForEndOfFrame _ => phase == Phase.EndOfFrame,
            _ when phase != Phase.Update || c.frame == Time.frameCount => false,
            WaitForSeconds _ => Time.time >= c.until,
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => true
        };

        internal static void Tick(Phase phase)
        {
            foreach (var c in All.ToArray())
                if (!c.done && Ready(c, phase)) Advance(c);
        }
    }

    internal static class Invokes
    {
        sealed class Entry
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at, rate;
        }

        static readonly List<Entry> All = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string method, float time, float rate) =>
            All.Add(new Entry { owner = mb, method = method, at = Time.time + time, rate = rate });

        internal static void Cancel(MonoBehaviour mb, string method) =>
            All.RemoveAll(e => e.owner == (object)mb && (method == null || e.method == method));

        internal static void Tick()
        {
            foreach (var e in All.ToArray())
            {
                if (e.at > Time.time || !All.Contains(e)) continue;
                if (e.rate > 0f) e.at += e.rate;
                else All.Remove(e);
                // A name with no matching method runs nothing and logs nothing here; Unity logs an
                // error instead.
                Messages.Call(e.owner, e.method);
            }
        }
    }
}
