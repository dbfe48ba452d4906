/*
 * Adds two ForEach helpers: one over a dictionary's values, optionally filtered by a predicate,
 * and one over an array.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraRa.Utils
{
    /// <summary>Extension for ForEach operations on collections.</summary>
    internal static class ForEachEx
    {
        /// <summary>Perform action on each dictionary value matching predicate.</summary>
        public static void ForEach<TKey, TValue>(
            [CanBeNull] this Dictionary<TKey, TValue> value,
            Action<TValue> action,
            Func<TValue, bool> predicate = null)
        {
            // A null dictionary does nothing. The values are copied to a list before the action
            // runs, so the action can change the dictionary without breaking the loop.
            if (predicate == null)
            {
                if (value != null)
                    value.Values.ToList().ForEach(action);
            }
            else
            {
                // The filter runs over the values before any action runs, and the copied list then
                // drives the calls.
                if (value != null)
                    value.Values.Where(predicate).ToList().ForEach(action);
            }
        }

        /// <summary>Iterate over array elements.</summary>
        public static void ForEach<T>(this T[] array, Action<T> action)
        {
            // A null array throws when foreach begins; elements are visited in index order.
            foreach (var t in array)
                action(t);
        }
    }
}
