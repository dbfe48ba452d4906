/*
 * Sets one edge of a RectTransform's offset from its anchors, leaving the other axis as it was.
 */
using UnityEngine;

namespace Utils
{
    public static class RectTransformEx
    {
        public static void SetLeft(this RectTransform rt, float left)
        {
            rt.offsetMin = new Vector2(left, rt.offsetMin.y);
        }

        public static void SetRight(this RectTransform rt, float right)
        {
            // offsetMax is measured outward, so it is negated: SetRight(10) stores -10 and insets
            // the edge by 10.
            rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
        }

        public static void SetTop(this RectTransform rt, float top)
        {
            rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
        }

        public static void SetBottom(this RectTransform rt, float bottom)
        {
            rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
        }
    }
}
