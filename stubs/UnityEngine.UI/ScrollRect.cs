// Stands in for Unity UI's ScrollRect, layout groups and fitters, and CanvasScaler: they hold their values and arrange nothing.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        RectTransform _content;

        /// <summary>
        /// Unity leaves content null until one is assigned; this stub makes a child named "Content"
        /// on first read and keeps it.
        /// </summary>
        public RectTransform content { get => _content ? _content : _content = (RectTransform)UIChild.Make<Transform>(this, "Content"); set => _content = value; }
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
        public Vector2 velocity { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour { }

    public class AspectRatioFitter : MonoBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class CanvasScaler : MonoBehaviour { }
}
