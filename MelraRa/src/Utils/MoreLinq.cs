/*
 * Extra sequence helpers: de-duplication by key, taking the last elements, and picking a random
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace Utils
{
    internal static class MoreLinq
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
            System.Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // Lazy, and keeps the first element seen for each key.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static IEnumerable<T> TakeLast<T>(IEnumerable<T> source, int count)
        {
            // Enumerates source twice, once to count it and once to skip.
            return source.Skip(System.Math.Max(0, source.Count() - count));
        }

        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            // Unity's integer Random.Range excludes its upper bound, so every index can be chosen.
            return source.ElementAt(Random.Range(0, source.Count()));
        }
    }
}
