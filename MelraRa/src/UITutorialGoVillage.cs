/*
 * Highlights the building-buying button of the game type panel. Each OnGUI pass copies the
 * button's position and size, padded by 10 units on each axis, to the selection frame, then
 * reframes the four background panels around it.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UITutorialGoVillage : MonoBehaviour
{
    public RectTransform rect;

    public RectTransform selection;

    public RectTransform leftBg;
    public RectTransform rightBg;
    public RectTransform topBg;
    public RectTransform bottomBg;

    /// <summary>
    /// The frame's edges become anchor fractions of rect. For example, rect 800x600, position
    /// (200,300) and a frame from -40 to 40 give x 0.2..0.3 and y 0.433..0.567, so the left panel
    /// covers x 0..0.2 within that band.
    /// </summary>
    void UpdateSelection(Vector2 position)
    {
        Vector2 min = new Vector2((position.x + selection.rect.min.x) / rect.rect.width, (position.y + selection.rect.min.y) / rect.rect.height);
        Vector2 max = new Vector2((position.x + selection.rect.max.x) / rect.rect.width, (position.y + selection.rect.max.y) / rect.rect.height);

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
        var buildingBuyingButton = Singleton<UIPrimeController>.I.gameTypePanel.buildingBuyingBtn;
        RectTransform rt = buildingBuyingButton.GetComponent<RectTransform>();
        Vector3[] v = new Vector3[4];
        rt.GetWorldCorners(v);
        selection.transform.position = rt.transform.position;
        selection.sizeDelta = rt.sizeDelta + new Vector2(10f, 10f);
        UpdateSelection(selection.anchoredPosition);
    }
}
