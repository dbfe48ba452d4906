/*
 * Grows a scroll view by a fixed step while its content has fewer children than childLimit,
 * switching layout control from the content size fitter to the viewport layout element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public class ScrollViewEx : MonoBehaviour
    {
        [SerializeField] private ContentSizeFitter panelContentSizeFitter;
        [SerializeField] private LayoutElement viewportLayoutElement;
        [SerializeField] private GameObject content;
        [SerializeField] private int childLimit;
        private RectTransform _scrollViewRectTran;

        private void Awake()
        {
            _scrollViewRectTran = GetComponent<RectTransform>();
        }

        public void TryExpandScrollView()
        {
            // With childLimit 5, three children grow the height by 55, while five or more leave it
            // unchanged; Awake must have cached the RectTransform before this runs.
            if (childLimit > content.transform.childCount)
            {
                SetActiveExpandingScrollView(false);
                Vector2 size = _scrollViewRectTran.sizeDelta;
                size.y += 55;
                _scrollViewRectTran.sizeDelta = size;
            }
        }

        public void SetActiveExpandingScrollView(bool trigger)
        {
            // The two components are always set to opposite states.
            panelContentSizeFitter.enabled = trigger;
            viewportLayoutElement.enabled = !trigger;
        }
    }
}
