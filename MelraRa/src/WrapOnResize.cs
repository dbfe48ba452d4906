/*
 * Chooses a wrapped or unwrapped layout once, at Start. When Screen.width is at most
 * resolutionToWrapWidth, it sets this element's height and the target's anchored position to the
 * after-wrap values; otherwise it uses the before-wrap ones. Width is kept, and later resizes are
 * not handled.
 */
using UnityEngine;
using UnityEngine.Events;

public class WrapOnResize: MonoBehaviour
{
    /// <summary>
    /// Inside this class, gameObject means this RectTransform field, which hides the inherited
    /// Component.gameObject.
    /// </summary>
    [SerializeField]
    private RectTransform gameObject;
    [SerializeField]
    private int resolutionToWrapWidth;
    [SerializeField]
    private float parentElementHeightBeforeWrap;
    [SerializeField]
    private float parentElementHeightAfterWrap;
    [SerializeField]
    private Vector2 positionBeforeWrap;
    [SerializeField]
    private Vector2 positionAfterWrap;

    private void Start()
    {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;

        var rectTransform = GetComponent<RectTransform>();

        if (screenWidth <= resolutionToWrapWidth)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, parentElementHeightAfterWrap);
            gameObject.anchoredPosition = positionAfterWrap;
        }
        else
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, parentElementHeightBeforeWrap);
            gameObject.anchoredPosition = positionBeforeWrap;
        }
    }

    void Update()
    {
        
    }
}
