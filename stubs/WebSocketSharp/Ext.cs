// Stands in for websocket-sharp's Ext (WebSocketSharp): the extension methods that the project's files reach through
// their `using WebSocketSharp;`.
using System;
using System.Collections.Generic;

namespace WebSocketSharp
{
    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => value == null || value.Length == 0;

        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> condition)
        {
            foreach (var element in source)
            {
                if (condition(element))
                    return true;
            }
            return false;
        }
    }
}
