/*
 * Sets a vertical velocity only when normalizedPosition.y is above 0, letting the ScrollRect's
 * inertia move the content.
 */
using UnityEngine.UI;

namespace Utils
{
    internal static class ScrollEx
    {
        public static void ScrollToBottom(this ScrollRect scrollRect)
        {
            if (scrollRect.normalizedPosition.y > 0)
            {
                scrollRect.velocity = new UnityEngine.Vector2(0, 1000);
            }
        }
    }
}
