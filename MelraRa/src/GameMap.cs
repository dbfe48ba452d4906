/*
 * Places the player and school markers on a UI map. World positions are normalised by the Bounds
 * singleton and then mapped into this map's rect. The school marker is recomputed every time the
 * map is enabled, while the player marker moves only when FindInterfacePoint is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Bounds = Billiard.Bounds;

public class GameMap : MonoBehaviour
{
    [SerializeField] private Image mapImage;
    [SerializeField] private Image playerBackgroundImage;
    [SerializeField] private RectTransform playerImageTransform;
    [SerializeField] private RectTransform schoolImageTransform;
    [SerializeField] private Sprite mainMapImage;
    [SerializeField] private Sprite autumnMapImage;
    [SerializeField] private Sprite winterMapImage;
    [SerializeField] private Color mainPlayerBackground;
    [SerializeField] private Color autumnPlayerBackground;
    [SerializeField] private Color winterPlayerBackground;

    private RectTransform mapTransform => transform as RectTransform;

    private void OnEnable()
    {
        SetMapImage();
        SetPlayerBackground();

        FindSchoolPoint();
    }

    public void FindInterfacePoint(Transform worldTransform)
    {
        Vector2 normalizePos = Singleton<Bounds>.I.FindNormalizePositions(worldTransform.position);
        // A normalised (0.5, 0.5) lands at the rect centre, because the rect's coordinates are
        // measured from its pivot.
        playerImageTransform.anchoredPosition = Rect.NormalizedToPoint(mapTransform.rect, normalizePos);
    }

    private void FindSchoolPoint()
    {
        Vector3 schoolTransform = new Vector3(31.72f, 0, 60.7f);
        Vector2 normalizePos = Singleton<Bounds>.I.FindNormalizePositions(schoolTransform);
        schoolImageTransform.anchoredPosition = Rect.NormalizedToPoint(mapTransform.rect, normalizePos);
    }

    private void SetMapImage()
    {
    }

    private void SetPlayerBackground()
    {
    }
}
