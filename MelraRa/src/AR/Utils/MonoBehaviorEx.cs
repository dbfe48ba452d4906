/*
 * Coroutine-based helpers for delayed calls and for component lookup.
 */
using System;
using System.Collections;
using Api;
using UnityEngine;

namespace AR.Utils
{
    public static class MonoBehaviorEx
    {
        /// <summary>
        /// Runs action after time seconds of scaled time, as a coroutine owned by monoBehaviour, so
        /// that behaviour's StopAllCoroutines cancels it; a null action starts nothing and returns
        /// null.
        /// </summary>
        public static Coroutine Invoke(this MonoBehaviour monoBehaviour, Action action, float time)
        {
            return action == null ? null : monoBehaviour.StartCoroutine(InvokeDelay(action, time));
        }

        static IEnumerator InvokeDelay(Action action, float time)
        {
            yield return new WaitForSeconds(time);
            action.Invoke();
        }

        public static T GetOrAddComponent<T>(this GameObject o) where T : Component
        {
            if (!o.TryGetComponent<T>(out var c))
            {
                c = o.AddComponent<T>();
            }
            return c;
        }
        
        /// <summary>
        /// Converts to seconds (250 becomes 0.25) and runs on the behaviour held in
        /// ApiHelper.helper.
        /// </summary>
        internal static Coroutine InvokeMilliseconds(Action action, float time)
        {
            return InvokeSeconds(action, time / 1000);
        }
        
        internal static Coroutine InvokeSeconds(Action action, float time)
        {
            return Invoke(ApiHelper.helper, action, time);
        }
    }
}
