/*
 * Extends AspectRatioFitter to stretch targetRect so it covers this element. Each axis scale is
 * this rect's size divided by the target's, recomputed in Start and on every dimension change.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AspectRatioScaler : AspectRatioFitter
{

    public RectTransform targetRect;

    private RectTransform rect;

    private void Start()
    {
        rect = transform.GetComponent<RectTransform>();
        UpdateTarget();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        UpdateTarget();
    }

    private void UpdateTarget()
    {
        // For example, a rect 800 wide over a 400-wide target gives scaleX 2.
        if (targetRect != null && rect != null)
        {
            float scaleX = rect.rect.width / targetRect.rect.width;
            float scaleY = rect.rect.height / targetRect.rect.height;

            targetRect.localScale = new Vector2(scaleX, scaleY);
        }
    }
}
