using System.Linq;

namespace MelraRa.Utils
{
    /// <summary>Array extensions.</summary>
    internal static class ArrayEx
    {
        /// <summary>Returns elements from <paramref name="startIndex"/> to <paramref name="endIndex"/> (exclusive).</summary>
        public static T[] Slice<T>(this T[] array, int startIndex, int endIndex)
        {
            // A start past the end gives an empty array; an end below the start passes a negative
            // count to Take, which also yields empty.
            return array.Skip(startIndex).Take(endIndex - startIndex).ToArray();
        }

        /// <summary>Returns all elements from <paramref name="startIndex"/> to end.</summary>
        public static T[] Slice<T>(this T[] array, int startIndex)
        {
            return array.Skip(startIndex).ToArray();
        }
    }
}
