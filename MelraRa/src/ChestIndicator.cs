/*
 * Shows an arrow that points from the player to the chest on the ground plane. It appears at once
 * if the tutorial was shown; otherwise it appears after minutesToHint real-time minutes, provided
 * chests remain. Within hideDistance it turns green and hides two seconds later.
 */
using System.Collections;
using UnityEngine;

public class ChestIndicator : MonoBehaviour
{
    [SerializeField] private float minutesToHint;
    [SerializeField] private GameObject arrow;
    [SerializeField] private Renderer arrowRenderer;
    [SerializeField] private float hideDistance;

    private Vector3 chestPosition;

    void Start()
    {
        arrow.SetActive(false);
        // Read once, so a chest spawned or moved later is not tracked.
        chestPosition = ChestController.I.GetChestPosition();

        if (UIPrimeController.I.tutorialPanel.tutorialShown)
        {
            arrow.SetActive(true);
            return;
        }
        
        if (chestPosition != Vector3.zero)
        {
            StartCoroutine(ShowArrowAfterTime());
        }
    }

    void Update()
    {
        // Zero is the "no chest" value from GetChestPosition.
        if (chestPosition == Vector3.zero)
        {
            return;
        }

        if (!arrow.activeSelf)
        {
            return;
        }

        Vector3 playerPosition = SimpleGameManager.I.GetPlayerPosition();

        Vector3 direction = chestPosition - playerPosition;
        // Flattening the direction keeps the arrow level. The extra 90° X rotation then lays it
        // along the ground.
        direction.y = 0;
        arrow.transform.rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(90, 0, 0);

        float distance = Vector3.Distance(playerPosition, chestPosition);

        if (distance <= hideDistance)
        {
            arrowRenderer.material.color = Color.green;
            StartCoroutine(HideArrowAfterTime());
        }
    }

    IEnumerator ShowArrowAfterTime()
    {
        // Real-time seconds, so pausing via timeScale does not delay the hint; for example 1.5
        // minutes gives 90 seconds.
        yield return new WaitForSecondsRealtime(minutesToHint * 60f);

        if (ChestController.I.HasSpawnedChests())
        {
            arrow.SetActive(true);
        }
    }

    IEnumerator HideArrowAfterTime()
    {
        yield return new WaitForSecondsRealtime(2f);

        arrow.SetActive(false);
    }
}
