/*
 * Looks up strings held through weak references, so a cached string can disappear once nothing
 * else refers to it.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    class StringCache
    {
        private static readonly Dictionary<string, WeakReference> _cache = new Dictionary<string, WeakReference>();


        public static void AddToCache()
        {

        }

        /// <summary>
        /// Returns true only when the key exists and its target is still alive; a missing key or a
        /// collected target gives false with value set to string.Empty rather than null.
        /// </summary>
        public static bool TryGetCached(string key, out string value)
        {
            WeakReference weakReference;
            if (_cache.TryGetValue(key, out weakReference))
            {
                string content = weakReference.Target as string;
                if (content != null)
                {
                    value = content;
                    return true;
                }
                value = string.Empty;
                return false;
            }
            value = string.Empty;
            return false;
        }
    }
}
