/*
 * Adds extension methods that pass actions to UMTDispatcher.EnqueueAction. The generic versions
 * capture their arguments at call time in a closure. The delay version enqueues the
 * ApiHelper.helper.Invoke call itself, so the delay starts once that queued call runs.
 */
using System.Runtime.CompilerServices;
using AR.Utils;
using Api;
using TeacherPro;

namespace MelraRa.Utils
{
    public static class ThreadHelper
    {
        public static void InvokeInMainThread(this System.Action action)
        {
            UMTDispatcher.EnqueueAction(action);
        }

        public static void InvokeInMainThread<T>(this System.Action<T> action, T obj)
        {
            UMTDispatcher.EnqueueAction(() => action(obj));
        }

        public static void InvokeInMainThread<T, T1>(this System.Action<T, T1> action, T obj, T1 obj1)
        {
            UMTDispatcher.EnqueueAction(() => action(obj, obj1));
        }

        public static void InvokeInMainThreadDelay(this System.Action action, float delay)
        {
            InvokeInMainThread(() => ApiHelper.helper.Invoke(action, delay));
        }
    }
}
