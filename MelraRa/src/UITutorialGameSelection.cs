/*
 * Draws a spotlight over the second standard game. Each OnGUI pass moves the selection frame to
 * that game's screen position, then anchors four background panels around the frame so only its
 * area stays uncovered.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

public class UITutorialGameSelection : MonoBehaviour
{
    public RectTransform rect;

    public RectTransform selection;

    public RectTransform leftBg;
    public RectTransform rightBg;
    public RectTransform topBg;
    public RectTransform bottomBg;

    /// <summary>
    /// Corners become fractions of rect, which is exact when the selection's anchor sits at rect's
    /// bottom-left. For example, rect 1000x500, position (400,200) and a frame spanning -50..50
    /// give min (0.35,0.3) and max (0.45,0.5). The left and right panels fill that row beside the
    /// frame, and the top and bottom panels take the full width above and below it.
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
        if (Singleton<GameSelection>.CheckInstance(false))
        {
            Vector3 position = Singleton<GameSelection>.I.standardGames[1].transform.position;
            selection.transform.position = Camera.main.WorldToScreenPoint(position);
            UpdateSelection(selection.anchoredPosition);
        }
    }

    [Button(null, EButtonEnableMode.Always)]
    void Test()
    {
        UpdateSelection(selection.anchoredPosition);
    }
}
