/*
 * Highlights the walk button of the building construct panel. Each OnGUI pass places the selection
 * frame on the button at its size minus one unit per axis, then reframes the four background
 * panels so only the frame stays open.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UITutorialGoWalk : MonoBehaviour
{
    public RectTransform rect;

    public RectTransform selection;

    public RectTransform leftBg;
    public RectTransform rightBg;
    public RectTransform topBg;
    public RectTransform bottomBg;

    void UpdateSelection(Vector2 position)
    {
        Vector2 min = new Vector2((position.x + selection.rect.min.x) / rect.rect.width, (position.y + selection.rect.min.y) / rect.rect.height);
        Vector2 max = new Vector2((position.x + selection.rect.max.x) / rect.rect.width, (position.y + selection.rect.max.y) / rect.rect.height);

        // The left and right panels span only the frame's height band, while the top and bottom
        // panels take the full width, so the four never overlap. A frame at x 0.5..0.7 leaves the
        // left panel covering 0..0.5.
        leftBg.anchorMin = new Vector2(0, min.y);
        leftBg.anchorMax = new Vector2(min.x, max.y);

        rightBg.anchorMin = new Vector2(max.x, min.y);
        rightBg.anchorMax = new Vector2(1, max.y);

        topBg.anchorMin = new Vector2(0, max.y);
        topBg.anchorMax = new Vector2(1, 1);

        bottomBg.anchorMin = new Vector2(0, 0);
        bottomBg.anchorMax = new Vector2(1, min.y);
    }

    private void OnGUI()
    {
        var walkButton = Singleton<UIPrimeController>.I.buildingConstructPanel.walkButton;
        RectTransform rt = walkButton.GetComponent<RectTransform>();
        selection.transform.position = rt.transform.position;
        selection.sizeDelta = rt.sizeDelta + new Vector2(-1f, -1f);
        UpdateSelection(selection.anchoredPosition);
    }
}
